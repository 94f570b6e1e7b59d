using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NFSSABooster.Tests
{
    /// <summary>
    /// Points BPath's game and temp folders at a fresh folder for each test, and removes it after.
    /// </summary>
    public abstract class TempFolders : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "nfssab-" + Guid.NewGuid().ToString("N"));

        protected TempFolders()
        {
            Directory.CreateDirectory(Root);
            BPath._MTAPath = Path.Combine(Root, "game");
            BPath._TEMPPath = Path.Combine(Root, "temp") + Path.DirectorySeparatorChar;
        }

        public virtual void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
