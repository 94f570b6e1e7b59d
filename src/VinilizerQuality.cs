namespace NFSSABooster
{
    /// <summary>
    /// Render target sizes for Vinilizer.SetQuality: 512, 1024 or 2048 pixels square.
    /// </summary>
    enum VinilizerQuality
    {
        MEDIUM,
        HIGH,
        VERY_HIGH
    }
}
