/*
 * Runs a file-based heartbeat with the game script: every 3 seconds one timer writes a rising
 * counter to boosteractivity in the booster folder, and another reads scriptactivity to judge
 * whether the script is alive. While idle, a changed reading with a requiredversion file present
 * first checks the version, then enables the booster on a later change. While active, two
 * unchanged ticks in a row or a missing file disable it. IsActive, Connecting and LastActivity are
 * public static state read elsewhere.
 */
using Microsoft.Win32;
using NFSSABooster.Forms;
using NFSSABooster.Properties;
using System;
using System.Timers;
using System.IO;

namespace NFSSABooster
{
    class Activity
    {
        /// <summary>
        /// Guards Start and Stop so repeated calls neither create a second pair of timers nor
        /// dispose null ones.
        /// </summary>
        private static bool Enabled = false;
        private static System.Timers.Timer UpdateActivityTimer;
        private static System.Timers.Timer CheckActivityTimer;
        /// <summary>
        /// Heartbeat counter; Stop never resets it, so after a restart the written value keeps
        /// rising from where it was.
        /// </summary>
        private static int ActivityCount;

        public static bool IsActive = false;
        public static bool Connecting = false;
        /// <summary>
        /// Last content read from scriptactivity; while active a leading underscore marks one tick
        /// with no change, and null means nothing has been read since startup or the last
        /// disconnect.
        /// </summary>
        public static string LastActivity;

        public static void Start()
        {
            if (Enabled) return;
            UpdateActivityTimer = new System.Timers.Timer();
            UpdateActivityTimer.Interval = 3000;
            UpdateActivityTimer.Elapsed += UpdateActivity;
            UpdateActivityTimer.Enabled = true;
            CheckActivityTimer = new System.Timers.Timer();
            CheckActivityTimer.Interval = 3000;
            CheckActivityTimer.Elapsed += CheckActivity;
            CheckActivityTimer.Enabled = true;
            Enabled = true;
        }

        public static void Stop()
        {
            if (!Enabled) return;
            UpdateActivityTimer.Enabled = false;
            UpdateActivityTimer.Elapsed -= UpdateActivity;
            UpdateActivityTimer.Dispose();
            UpdateActivityTimer = null;
            CheckActivityTimer.Enabled = false;
            CheckActivityTimer.Elapsed -= CheckActivity;
            CheckActivityTimer.Dispose();
            CheckActivityTimer = null;
            Enabled = false;
        }

        private static void UpdateActivity(Object sender, ElapsedEventArgs e)
        {
            ActivityCount++;
            File.WriteAllText(BPath.GetNFSSA(@"ngui-cache\booster\") + "boosteractivity", ActivityCount.ToString());
        }

        private static void CheckActivity(Object sender, ElapsedEventArgs e)
        {
            if (IsActive)
            {
                if (File.Exists(BPath.GetNFSSA(@"ngui-cache\booster\") + "scriptactivity"))
                {
                    string Data = File.ReadAllText(BPath.GetNFSSA(@"ngui-cache\booster\") + "scriptactivity");
                    // Example: LastActivity is "41"; a tick reading "41" turns it into "_41", and
                    // a second reading of "41" matches "_41" and disables the booster, about 6
                    // seconds after the last change.
                    if (Data == LastActivity || "_" + Data == LastActivity)
                    {
                        if ("_" + Data == LastActivity)
                        {
                            IsActive = false;
                            LastActivity = null;
                            Connecting = false;
                            Program.OnDisableBooster();
                            return;
                        }
                        LastActivity = "_" + LastActivity;
                        return;
                    }
                    LastActivity = Data;
                   return;
                }
                IsActive = false;
                LastActivity = null;
                Connecting = false;
                Program.OnDisableBooster();
            }
            else
            {
                if (File.Exists(BPath.GetNFSSA(@"ngui-cache\booster\") + "scriptactivity"))
                {
                    string Data = File.ReadAllText(BPath.GetNFSSA(@"ngui-cache\booster\") + "scriptactivity");
                    if (Data != LastActivity)
                    {
                        if (File.Exists(BPath.GetNFSSA(@"ngui-cache\booster\") + "requiredversion"))
                        {
                            Connecting = true;
                            // A required version above VersionCount stops both timers, so no
                            // heartbeats or checks happen until Start runs again.
                            if (Convert.ToInt32(File.ReadAllText(BPath.GetNFSSA(@"ngui-cache\booster\") + "requiredversion").Trim()) > Program.VersionCount)
                            {
                                Stop();
                                Program.OnOutdatedVersion();
                                return;
                            }
                            // A null LastActivity marks the first reading since startup or a
                            // disconnect, which is only recorded; the booster is enabled when a
                            // later tick sees the content change.
                            if (LastActivity != null)
                            {
                                IsActive = true;
                                Program.OnEnableBooster();
                            }
                            LastActivity = Data;
                            LastActivityChange = DateTime.Now;
                        }
                    }
                    else
                    {
                        if (LastActivity != null)
                        {
                            // Connecting falls back to false once an idle reading has stayed the
                            // same for over 6000 ms, two timer periods.
                            if ((DateTime.Now - LastActivityChange).TotalMilliseconds > 6000) Connecting = false;
                        }
                    }
                }
            }
        }

        private static DateTime LastActivityChange;
    }
}
