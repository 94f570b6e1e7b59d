/*
 * Shared helpers: a Convert class that takes over number parsing for the namespace, MD5 hashing to
 * lowercase hex for cache keys, gzip compression for cached textures, and file access that waits
 * out sharing and lock violations. IsFileLocked_CheckException is the single test deciding whether
 * an IOException counts as a lock, used by the retry loops here and in FileEx.
 */
using System;
using System.Globalization;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Security.Cryptography;

namespace NFSSABooster
{
    /// <summary>
    /// Shadows System.Convert for all code in this namespace. ToSingle takes '.' or ',' as the
    /// decimal separator in any culture: "1.5" and "1,5" both give 1.5.
    /// </summary>
    internal class Convert
    {
        public static float ToSingle(string str)
        {
            str = str.Replace(',', '.');

            return ToSingle(str, CultureInfo.InvariantCulture);
        }

        public static float ToSingle(string str, IFormatProvider provider)
        {
            return System.Convert.ToSingle(str, provider);
        }

        public static int ToInt32(string str)
        {
            // Dots become commas before parsing with the current culture; plain digits such as "2"
            // parse unchanged.
            str = str.Replace('.', ',');

            return System.Convert.ToInt32(str);
        }
    }

    class Utility
    {
        // https://msdn.microsoft.com/en-us/library/windows/desktop/ms681381(v=vs.85).aspx
        private const int
            ERROR_SHARING_VIOLATION = 32,
            ERROR_LOCK_VIOLATION = 33;

        /// <summary>
        /// An MD5 digest is 16 bytes, so the result is always 32 lowercase hex characters.
        /// </summary>
        public static string GetMD5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return HexStringFromBytes(md5.ComputeHash(data));
            }
        }

        public static string GetMD5(string data)
        {
            // UTF-8 gives plain ASCII text the same bytes, and keeps other characters apart.
            return GetMD5(Encoding.UTF8.GetBytes(data));
        }

        public static string HexStringFromBytes(byte[] bytes)
        {
            var sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                // x2 pads to two lowercase digits, so byte 10 becomes "0a" and 255 becomes "ff".
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        public static byte[] Compress(byte[] raw)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // leaveOpen is true so the memory stream survives the gzip stream's disposal,
                // which writes the remaining compressed data and footer before ToArray reads it.
                using (GZipStream gzip = new GZipStream(memory, CompressionMode.Compress, true))
                {
                    gzip.Write(raw, 0, raw.Length);
                }
                return memory.ToArray();
            }
        }

        public static byte[] Decompress(byte[] gzip)
        {
            using (GZipStream stream = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress))
            {
                const int size = 4096;
                byte[] buffer = new byte[size];
                using (MemoryStream memory = new MemoryStream())
                {
                    int count = 0;
                    do
                    {
                        // Read returns 0 only at the end of the gzip data, which ends the loop;
                        // smaller counts are copied as they come.
                        count = stream.Read(buffer, 0, size);
                        if (count > 0)
                        {
                            memory.Write(buffer, 0, count);
                        }
                    }
                    while (count > 0);
                    return memory.ToArray();
                }
            }
        }

        /// <summary>
        /// Same unlimited retry while the file is locked as FileEx, every 2 ms.
        /// </summary>
        public static string[] FileReadAllLines_Locked(string file)
        {
            try
            {
                return File.ReadAllLines(file);
            }
            catch (IOException e) when (IsFileLocked_CheckException(e))
            {
                Thread.Sleep(2);
                return FileReadAllLines_Locked(file);
            }
        }

        public static void FileDelete_Locked(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (IOException e) when (IsFileLocked_CheckException(e))
            {
                Thread.Sleep(2);
                FileDelete_Locked(file);
            }
        }

        public static void FileMove_Locked(string file1, string file2)
        {
            try
            {
                File.Move(file1, file2);
            }
            catch (IOException e) when (IsFileLocked_CheckException(e))
            {
                Thread.Sleep(2);
                FileMove_Locked(file1, file2);
            }
        }

        public static Boolean IsFileLocked_CheckException(Exception exception)
        {
            // An HRESULT built from a Win32 error keeps the code in its low 16 bits: 0x80070020
            // masked with 0xFFFF gives 0x20, which is 32, a sharing violation.
            int errorCode = Marshal.GetHRForException(exception) & ((1 << 16) - 1);
            return errorCode == ERROR_SHARING_VIOLATION || errorCode == ERROR_LOCK_VIOLATION;
        }

        public static Boolean IsFileLocked(String filePath)
        {
            try
            {
                // Opening for read and write with FileShare.None fails with a sharing violation
                // while another handle holds the file.
                using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
            catch (IOException exception)
            {
                if (IsFileLocked_CheckException(exception))
                {
                    return true;
                }
            }

            // A missing file raises an IOException with another code and also yields false;
            // exceptions that aren't IOExceptions propagate.
            return false;
        }
    }
}
