using NFSSABooster.Forms;
using System;
using System.Windows.Forms;
using System.IO;

namespace NFSSABooster
{
    class BPath
    {
        public static string _MTAPath = "E:\\mta sa\\mods\\deathmatch\\resources\\";
        public static string _TEMPPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\NFSSABoster\";

        /// <summary>
        /// Both getters create the directory on every call, so the returned path always exists.
        /// GetTemp("") yields the base folder with a trailing backslash, ready for a file name.
        /// </summary>
        public static string GetNFSSA(string folder)
        {
            string ret = _MTAPath + "\\mods\\deathmatch\\resources\\" + folder;
            Directory.CreateDirectory(ret);
            return ret;
        }

        public static string GetTemp(string folder)
        {
            string ret = _TEMPPath + folder;
            Directory.CreateDirectory(ret);
            return ret;
        }
    }
}
