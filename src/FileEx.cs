using System.IO;
using System.Threading;

namespace NFSSABooster
{
    /// <summary>
    /// Each wrapper repeats the call after 5 ms while the file is locked (a sharing or lock
    /// violation), with no retry limit, so callers block for as long as the lock lasts. Any other
    /// error, such as a missing file or an existing move target, is thrown at once.
    /// </summary>
    class FileEx
    {
        private const int EXCEPTION_INTERVAL = 5;

        public static void WriteAllText(string file, string data)
        {
            try
            {
                File.WriteAllText(file, data);
            }
            catch (IOException e) when (Utility.IsFileLocked_CheckException(e))
            {
                Thread.Sleep(EXCEPTION_INTERVAL);
                WriteAllText(file, data);
            }
        }

        public static string[] ReadAllLines(string file)
        {
            try
            {
                return File.ReadAllLines(file);
            }
            catch (IOException e) when (Utility.IsFileLocked_CheckException(e))
            {
                Thread.Sleep(EXCEPTION_INTERVAL);
                return ReadAllLines(file);
            }
        }

        public static void WriteAllBytes(string file, byte[] data)
        {
            try
            {
                File.WriteAllBytes(file, data);
            }
            catch (IOException e) when (Utility.IsFileLocked_CheckException(e))
            {
                Thread.Sleep(EXCEPTION_INTERVAL);
                WriteAllBytes(file, data);
            }
        }

        public static byte[] ReadAllBytes(string file)
        {
            try
            {
                return File.ReadAllBytes(file);
            }
            catch (IOException e) when (Utility.IsFileLocked_CheckException(e))
            {
                Thread.Sleep(EXCEPTION_INTERVAL);
                return ReadAllBytes(file);
            }
        }

        public static void Delete(string file)
        {
            try
            {
                // File.Delete does not throw for a missing file, so deleting an absent path
                // returns at once.
                File.Delete(file);
            }
            catch (IOException e) when (Utility.IsFileLocked_CheckException(e))
            {
                Thread.Sleep(EXCEPTION_INTERVAL);
                Delete(file);
            }
        }

        public static void Move(string file1, string file2)
        {
            try
            {
                File.Move(file1, file2);
            }
            catch (IOException e) when (Utility.IsFileLocked_CheckException(e))
            {
                Thread.Sleep(EXCEPTION_INTERVAL);
                Move(file1, file2);
            }
        }
    }
}
