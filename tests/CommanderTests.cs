/*
 * Drives the command exchange file by file: each test writes a command file into the booster
 * folder, lets Commander.CheckCommand or the watcher answer it, then reads commandresult and the
 * rendered DDS or temp images. The constructor builds a vinyl pack whose DATAFILE lists four
 * vinyls with one flat-coloured layer each, a decal pack of two white 256 by 64 images and a crew
 * logo, then initializes VinylContainer, which Dispose tears down again. The Plain line of
 * DATAFILE writes one scale as 1.0 and the other as 1,0, so both decimal separators get parsed.
 * Render quality is static and is kept at HIGH between tests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace NFSSABooster.Tests
{
    /// <summary>
    /// Render commands as the watcher runs them, on packs made here with the container
    /// initialized as Program.OnEnableBooster does it.
    /// </summary>
    public class CommanderTests : TempFolders
    {
        // name;posx posy dscalex dscaley coloring mirroring transx transy scalex scaley rotate defrot
        const string DataFile =
            "Plain;0 0 1.0 1,0 0 0 100 100 100 100 180 0\n" +
            "Split Red;300 100 1 1 1 1 100 100 100 100 180 0\n" +
            "Split Blue;450 100 1 1 2 2 100 100 100 100 180 0\n" +
            "Body Gradient;600 0 1 1 1 0 100 100 100 100 180 0\n";

        /// <summary>
        /// Command lines for a paintjob: the command name, a crew name matching the logo file the
        /// constructor writes, a body colour as three HSV parts, one line for each vinyl in
        /// DATAFILE, then a crew logo line.
        /// </summary>
        static readonly string[] Paintjob =
        {
            "paintjob", "mycrew", "0 9 9",
            "Plain;150 150 150 150 180;120,9,9,100",
            "Split Red;150 150 150 150 180;240,9,9,100 0,0,9,50",
            "Split Blue;150 150 150 150 180;0,9,9,100 120,9,9,100 240,9,9,100",
            "Body Gradient;150 150 150 150 180;60,9,9,100 0,0,0,100",
            "CREWLOGOHOOD;150 150 150 150 180;0,0,9,100",
        };

        readonly string Booster;

        public CommanderTests()
        {
            // Every layer image is a single flat colour, so any pixel read back from a render
            // depends only on the tint applied to it.
            Packs.Write(BPath.GetNFSSA(@"ngui-dprvd\") + "vinyls.pack",
                Packs.Entry("DATAFILE", DataFile),
                Packs.Entry("Plain.layer1", Color.White),
                Packs.Entry("Split Red.layer1", Color.FromArgb(255, 255, 128, 0)),
                Packs.Entry("Split Blue.layer1", Color.FromArgb(255, 0, 255, 255)),
                Packs.Entry("Body Gradient.layer1", Color.Red));
            // Two decals of the same size, so that a slot's position in the output can be worked
            // out from the 64-pixel height.
            Packs.Write(BPath.GetNFSSA(@"ngui-dprvd\") + "decals.pack",
                Packs.Entry("1", Color.White, 256, 64),
                Packs.Entry("2", Color.White, 256, 64));
            // Named mycrew to match the crew field of Paintjob.
            File.WriteAllBytes(BPath.GetNFSSA(@"ngui-cache\cl\") + "mycrew", Packs.Png(Color.Blue, 32, 32));
            Booster = BPath.GetNFSSA(@"ngui-cache\booster\");
            // Runs only after both packs and the logo are in place.
            VinylContainer.Initialize();
        }

        public override void Dispose()
        {
            // Released before base.Dispose deletes the folder tree that holds the packs.
            VinylContainer.DeInitialize();
            base.Dispose();
        }

        string Run(params string[] lines)
        {
            // Removed first, so that a result left by an earlier command is never read as this
            // one's.
            File.Delete(Booster + "commandresult");
            File.WriteAllLines(Booster + "command", lines);
            // Handles the command on this thread; the asserts below need commandfinished to exist
            // and the command file to be gone by the time it returns.
            Commander.CheckCommand(false);
            Assert.True(File.Exists(Booster + "commandfinished"));
            Assert.False(File.Exists(Booster + "command"));
            return File.ReadAllText(Booster + "commandresult");
        }

        static void AssertDxt3(string file)
        {
            byte[] dds = File.ReadAllBytes(file);
            // A DDS file starts with this four-byte magic, and the pixel format's FourCC sits at
            // byte 84: 4 magic bytes plus 80 bytes into the header.
            Assert.Equal("DDS ", Encoding.ASCII.GetString(dds, 0, 4));
            Assert.Equal("DXT3", Encoding.ASCII.GetString(dds, 84, 4));
        }

        [Fact]
        public void PaintjobCommandGivesDxt3Texture()
        {
            Assert.Equal("ok", Run(Paintjob));
            AssertDxt3(Booster + "VinilizerRT.dds");
            // The intermediate bitmap is no longer in the temp folder once the command path has
            // turned it into the DDS.
            Assert.False(File.Exists(BPath.GetTemp("") + "VinilizerRT.bmp"));
        }

        [Fact]
        public void DecalsCommandGivesDxt3Texture()
        {
            Assert.Equal("ok", Run("decals", "1;120,9,9 0 2 0"));
            AssertDxt3(Booster + "DecalizerRT.dds");
        }

        [Fact]
        public void RepeatedCommandIsAnsweredFromCacheWithoutCompressor()
        {
            Assert.Equal("ok", Run("decals", "2 1"));
            byte[] first = File.ReadAllBytes(Booster + "DecalizerRT.dds");
            File.Delete(Booster + "DecalizerRT.dds");
            string path = Environment.GetEnvironmentVariable("PATH");
            // With PATH cut down, the second run can only answer ok from the texture cache,
            // without starting the compressor again.
            Environment.SetEnvironmentVariable("PATH", "/usr/bin:/bin");
            try
            {
                Assert.Equal("ok", Run("decals", "2 1"));
            }
            finally
            {
                // Restored in finally, so later tests keep the full PATH even if the assert
                // throws.
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // The cached answer matches the first render byte for byte.
            Assert.Equal(first, File.ReadAllBytes(Booster + "DecalizerRT.dds"));
        }

        [Fact]
        public void WatcherRunsANewCommandFile()
        {
            Commander.StartWatcher();
            try
            {
                File.WriteAllLines(Booster + "command", new[] { "decals", "1" });
                // Polls up to 100 times at 100 ms, about ten seconds, for the watcher to notice
                // the new file and finish it.
                for (int i = 0; i < 100 && !File.Exists(Booster + "commandfinished"); i++) System.Threading.Thread.Sleep(100);
            }
            finally
            {
                // Stopped in finally, so the watcher never outlives this test's folder.
                Commander.StopWatcher();
            }
            Assert.Equal("ok", File.ReadAllText(Booster + "commandresult"));
        }

        [Fact]
        public void EmptyCommandFailsAndIsLogged()
        {
            // With no lines at all, the result is fail and the error log gets an entry containing
            // ---.
            Assert.Equal("fail", Run());
            Assert.Contains("---", File.ReadAllText(BPath.GetTemp("") + "error.log"));
        }

        [Fact]
        public void FailedRenderDoesNotHoldUpTheNext()
        {
            // A body colour with only two parts and a decal tint with only two parts are both
            // malformed.
            Assert.Equal("fail", Run("paintjob", "false", "0 9"));
            Assert.Equal("fail", Run("decals", "1;120,9"));
            // The good commands run on a task so that, if a failed render still held things up,
            // the test fails after 20 seconds instead of hanging; the two results are joined, so
            // okok means both succeeded.
            Task<string> next = Task.Run(() => Run("paintjob", "false", "0 9 9") + Run("decals", "1"));
            Assert.True(next.Wait(20000), "still waiting for the failed render");
            Assert.Equal("okok", next.Result);
        }

        [Fact]
        public void UnknownCommandFinishesWithEmptyResult()
        {
            // A command name that Commander does not handle still finishes, as Run asserts, but
            // leaves an empty result.
            Assert.Equal("", Run("repaint", "1"));
        }

        [Fact]
        public void PaintjobDrawsBodyColourAndVinylTint()
        {
            // Called directly, so the temp bitmap stays behind to be read. By the HSV rule in
            // RulesTests, body 0 9 9 is red, and Plain's white layer tinted 120,9,9 comes out
            // green.
            Vinilizer.CreatePaintjob(new[] { "paintjob", "false", "0 9 9", Paintjob[3], "CREWLOGO;150 150 150 150 180;0,0,9,100" });
            using (Bitmap bmp = new Bitmap(BPath.GetTemp("") + "VinilizerRT.bmp"))
            {
                // HIGH renders 1024 square, so (1000,1000) lies inside the image, near its far
                // corner.
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), bmp.GetPixel(1000, 1000).ToArgb());
                Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), bmp.GetPixel(40, 50).ToArgb());
            }
        }

        [Fact]
        public void DecalsLeaveEmptySlotsTransparent()
        {
            // Decal 1 is 256 by 64, so (128,32) is its centre; (128,96) is the same point one
            // decal height lower, where the 0 entry leaves nothing drawn.
            Vinilizer.CreateDecals(new[] { "decals", "1;120,9,9 0" });
            using (Bitmap png = new Bitmap(BPath.GetTemp("") + "DecalizerRT.png"))
            {
                Assert.Equal(Color.FromArgb(255, 0, 255, 0).ToArgb(), png.GetPixel(128, 32).ToArgb());
                Assert.Equal(0, png.GetPixel(128, 96).A);
            }
        }

        [Fact]
        public void MediumQualityRendersAt512()
        {
            Vinilizer.SetQuality(VinilizerQuality.MEDIUM);
            try
            {
                Vinilizer.CreatePaintjob(new[] { "paintjob", "false", "0 9 9" });
                using (Bitmap bmp = new Bitmap(BPath.GetTemp("") + "VinilizerRT.bmp"))
                {
                    Assert.Equal(new Size(512, 512), bmp.Size);
                }
            }
            finally
            {
                // Quality is static, so it goes back to HIGH, the value the other tests expect,
                // even if rendering throws.
                Vinilizer.SetQuality(VinilizerQuality.HIGH);
            }
        }
    }
}
