/*
 * Starts the application: refuses to run beside another instance, records whether it was launched
 * with -autorun, compares the stored version count to reset cached state, lowers its own priority
 * and runs the main form. It also relays connection events from Activity to the forms,
 * VinylContainer and Commander, starting them in one order and stopping them in roughly the
 * reverse.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Timers;
using NFSSABooster.Forms;
using NFSSABooster.Properties;

namespace NFSSABooster
{
    internal class Program
    {
        public const string VersionString = "1.1";
        public const int VersionCount = 2;
        public const string AutoRunKeyLoc = @"Software\Microsoft\Windows\CurrentVersion\Run";
        public const string AutoRunKeyName = "NFSSABooster";
        /// <summary>
        /// The quoted executable path plus -autorun, the single argument Main checks to set
        /// ByAutorun.
        /// </summary>
        public static string AutoRunKeyValue = "\"" + Application.ExecutablePath + "\" -autorun";

        public static bool ByAutorun = false;
        public static bool ResetVersion = false;

        public static Main MainForm;
        public static Initial InitialForm;
        public static Status StatusForm;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The count includes this process, so more than one match means another copy runs;
            // under Mono the process name differs, so OtherMonoInstance checks separately.
            if (Process.GetProcessesByName(AutoRunKeyName).Length > 1 || OtherMonoInstance())
            {
                MessageBox.Show("Another instance of NFS:SA Booster is already running.", "NFS:SA Booster", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (args.Length == 1 && args[0] == "-autorun") ByAutorun = true;

            if (File.Exists(BPath.GetTemp("") + "version"))
            {
                // Convert here is NFSSABooster.Convert, which shadows System.Convert. A stored
                // count other than VersionCount removes the "initialized" marker and has the next
                // cache recount drop every cached texture.
                if (Convert.ToInt32(File.ReadAllText(BPath.GetTemp("") + "version").Trim()) != Program.VersionCount)
                {
                    File.Delete(BPath.GetTemp("") + "initialized");
                    ResetVersion = true;
                }
            }
            // The current count is written on every start, so a reset happens only on the first
            // run after the count changes.
            File.WriteAllText(BPath.GetTemp("") + "version", Program.VersionCount.ToString());

            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal;

            // All three forms exist before the message loop starts, so the static event handlers
            // below can reach them.
            MainForm = new Main();
            InitialForm = new Initial();
            StatusForm = new Status();

            Application.EnableVisualStyles();
            Application.Run(MainForm);
        }

        /// <summary>
        /// Under Mono another instance's process bears the runtime's name, and its command line
        /// names the executable.
        /// </summary>
        private static bool OtherMonoInstance()
        {
            foreach (Process p in Process.GetProcessesByName("mono-sgen"))
            {
                string cmdline = "/proc/" + p.Id + "/cmdline";
                // Splits the NUL-separated argument list from /proc and matches any argument whose
                // file name is the executable's name.
                if (File.Exists(cmdline) && File.ReadAllText(cmdline).Split('\0').Any(a => Path.GetFileName(a) == AutoRunKeyName + ".exe")) return true;
            }
            return false;
        }

        public static void OnOutdatedVersion()
        {
            MainForm.OnOutdatedVersion();
        }

        public static void OnEnableBooster()
        {
            Console.WriteLine("Connected with game - booster enabled");
            // A true return from the status form ends the handler, leaving the vinyl container and
            // command watcher unstarted.
            if (StatusForm.OnEnableBooster()) return;
            MainForm.UpdateStatusText();
            VinylContainer.Initialize();
            Commander.StartWatcher();
        }

        public static void OnDisableBooster()
        {
            Console.WriteLine("Lost connection with game - booster disabled");
            Commander.StopWatcher();
            VinylContainer.DeInitialize();
            MainForm.UpdateStatusText();
            Console.WriteLine("Awaiting for connection with game...");
        }
    }
}
