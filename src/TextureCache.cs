/*
 * Keeps converted textures gzip-compressed in the temp vdtc folder, keyed by name, and tracks
 * their total size to trigger clean-ups.
 */
using System;
using System.IO;

namespace NFSSABooster
{
    class TextureCache
    {
        public static int CacheSize = 24; // Порог размера кэша в Мб, после которого запускается очистка
        /// <summary>
        /// Compressed bytes written plus those kept by the last recount; it starts at 0, so files
        /// from earlier runs count only after the first recount.
        /// </summary>
        private static long SavedCount = 0;
        private const int MaxLifetime = 172800; // если файла не запрашивали в течении 2ух дней (в секундах), то удаляем его

        public static void ClearAndRecount()
        {
            SavedCount = 0;
            DateTime now = DateTime.Now;
            foreach (string FilePath in Directory.GetFiles(BPath.GetTemp("vdtc")))
            {
                FileInfo fi = new FileInfo(FilePath);
                if (((now - fi.LastAccessTime).TotalSeconds > MaxLifetime) || (Program.ResetVersion))
                {
                    FileEx.Delete(FilePath);
                }
                else
                {
                    SavedCount += fi.Length;
                }
            }
        }

        public static byte[] GetCached(string name)
        {
            if (!File.Exists(BPath.GetTemp("vdtc\\") + name)) return null;
            FileInfo fi = new FileInfo(BPath.GetTemp("vdtc\\") + name);
            // Access time is set by hand, so the expiry in ClearAndRecount counts from the last
            // request.
            fi.LastAccessTime = DateTime.Now;
            return Utility.Decompress(FileEx.ReadAllBytes(BPath.GetTemp("vdtc\\") + name));
        }

        public static void Cache(string name, byte[] data)
        {
            byte[] gzipped = Utility.Compress(data);
            FileEx.WriteAllBytes(BPath.GetTemp("vdtc\\") + name, gzipped);
            SavedCount += gzipped.Length;
            // The threshold is 24 × 1024 × 1024 = 25,165,824 bytes; the recount deletes only
            // expired files, or all of them after a version reset.
            if (SavedCount > (CacheSize * 1024 * 1024)) ClearAndRecount();
        }
    }
}
