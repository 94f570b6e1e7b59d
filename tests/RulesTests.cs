/*
 * Checks the small rules that rendering rests on: pack lookup, HSV conversion, number parsing in
 * any culture, texture cache eviction, and file wrappers that retry while a file is locked but
 * pass other errors straight out.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace NFSSABooster.Tests
{
    public class RulesTests : TempFolders
    {
        [Fact]
        public void PackReaderFollowsRedirectsKeepsFirstDuplicateAndMissesWithNull()
        {
            string pack = Path.Combine(Root, "test.pack");
            // Three entries: a.png, an alias redirecting to it, and a second a.png.
            Packs.Write(pack,
                Packs.Entry("a.png", "first"),
                Packs.Entry("alias", "REDIRECTTO:a.png"),
                Packs.Entry("a.png", "second"));
            using (PackReader reader = new PackReader(pack))
            {
                // The alias resolves to the first a.png, not to the later duplicate.
                Assert.Equal("first", Encoding.ASCII.GetString(reader.GetFile("alias")));
                Assert.Null(reader.GetFile("missing"));
                Assert.Equal("first", Encoding.ASCII.GetString(reader.GetFile("a.png")));
            }
        }

        [Fact]
        public void HsvTurnsIntoRgb()
        {
            // Saturation and value use a 0 to 9 scale here: hue 360 with 9 and 9 gives pure red,
            // and hue 120 with value 4.5 gives green at half strength.
            fRGB red = fRGB.FromStringHSV("360", "9", "9");
            Assert.Equal(new[] { 1f, 0f, 0f }, new[] { red.R, red.G, red.B });
            fRGB green = fRGB.FromStringHSV("120", "9", "4.5");
            Assert.Equal(new[] { 0f, 0.5f, 0f }, new[] { green.R, green.G, green.B });
        }

        [Fact]
        public void ConvertTakesDotOrCommaInAnyCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // en-US uses a dot and de-DE a comma as the decimal separator, so each string
                // matches only one culture's separator, yet both must give 1.5.
                foreach (string name in new[] { "en-US", "de-DE" })
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
                    Assert.Equal(1.5f, Convert.ToSingle("1.5"));
                    Assert.Equal(1.5f, Convert.ToSingle("1,5"));
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TextureCacheDropsIdleFilesOnlyPastCacheSize()
        {
            // A 10-byte file last accessed three days ago serves as an idle cache entry.
            string idle = BPath.GetTemp("vdtc\\") + "idle";
            File.WriteAllBytes(idle, new byte[10]);
            File.SetLastAccessTime(idle, DateTime.Now.AddDays(-3));
            TextureCache.Cache("fresh", new byte[10]);
            // With the normal cache size, the idle file survives a new Cache call.
            Assert.True(File.Exists(idle));
            // A cache size of 0 puts the folder over its limit on the next Cache call, which drops
            // the idle file but keeps the entry just written.
            TextureCache.CacheSize = 0;
            try
            {
                TextureCache.Cache("fresh", new byte[10]);
            }
            finally
            {
                TextureCache.CacheSize = 24;
            }
            Assert.False(File.Exists(idle));
            Assert.Equal(new byte[10], TextureCache.GetCached("fresh"));
        }

        [Fact]
        public void FileWrappersWaitOutALockAndThrowOtherErrors()
        {
            string file = Path.Combine(Root, "locked"), moved = Path.Combine(Root, "moved");
            File.WriteAllText(file, "data");
            File.WriteAllText(moved, "");
            Task<byte[]> read;
            using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // FileShare.None makes the read fail while the handle is open; the wrapper keeps
                // trying, so the task is still running after 100 ms and returns the data once the
                // handle closes.
                read = Task.Run(() => FileEx.ReadAllBytes(file));
                Thread.Sleep(100);
                Assert.False(read.IsCompleted);
            }
            Assert.Equal("data", Encoding.ASCII.GetString(read.Result));

            // A missing file, a directory given as a file and a move onto an existing file are not
            // lock conflicts, so each call must throw instead of retrying.
            Assert.IsType<FileNotFoundException>(Thrown(() => FileEx.ReadAllBytes(Path.Combine(Root, "missing"))));
            Assert.IsType<FileNotFoundException>(Thrown(() => Utility.FileReadAllLines_Locked(Path.Combine(Root, "missing"))));
            Assert.IsType<UnauthorizedAccessException>(Thrown(() => Utility.FileDelete_Locked(Root)));
            Assert.IsAssignableFrom<IOException>(Thrown(() => FileEx.Move(file, moved)));
            Assert.IsAssignableFrom<IOException>(Thrown(() => Utility.FileMove_Locked(file, moved)));
        }

        static Exception Thrown(Action action)
        {
            Task task = Task.Run(action);
            // Waits at most five seconds, so a wrapper that keeps retrying fails the test with a
            // message instead of hanging the run; the AggregateException is unwrapped, and null
            // comes back if nothing was thrown.
            Assert.True(Task.WaitAny(new[] { task }, 5000) == 0, "still retrying");
            return task.Exception?.InnerException;
        }
    }
}
