using NFSSABooster.Forms;
using System;
using System.Windows.Forms;
using System.IO;

namespace NFSSABooster
{
    class BPath
    {
        public static string _MTAPath = "E:\\mta sa\\";
        public static string _TEMPPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\NFSSABoster\";

        /// <summary>
        /// Both getters create the directory on every call, so the returned path always exists.
        /// GetTemp("") yields the base folder with a trailing separator, ready for a file name.
        /// Backslashes become the system's directory separator.
        /// </summary>
        public static string GetNFSSA(string folder)
        {
            string ret = (_MTAPath + "\\mods\\deathmatch\\resources\\" + folder).Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(ret);
            return ret;
        }

        public static string GetTemp(string folder)
        {
            string ret = (_TEMPPath + folder).Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(ret);
            return ret;
        }
    }
}
