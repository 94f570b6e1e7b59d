using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using NFSSABooster.Properties;

namespace NFSSABooster.Forms
{
    /// <summary>
    /// The main window: logo, connection status, render quality and the autorun choice.
    /// </summary>
    public partial class Main : Form
    {
        public Main()
        {
            InitializeComponent();
            logoBox.Image = Resources.logo;
            qualityBox.Items.AddRange(new object[] { VinilizerQuality.MEDIUM, VinilizerQuality.HIGH, VinilizerQuality.VERY_HIGH });
            qualityBox.SelectedItem = Vinilizer.Quality;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Program.AutoRunKeyLoc))
            {
                autorunBox.Checked = key.GetValue(Program.AutoRunKeyName) != null;
            }
        }

        private void Main_Load(object sender, EventArgs e)
        {
            string marker = BPath.GetTemp("") + "initialized";
            if (!File.Exists(marker) && Program.InitialForm.ShowDialog(this) != DialogResult.OK)
            {
                Close();
                return;
            }
            BPath._MTAPath = File.ReadAllText(marker);
            UpdateStatusText();
            statusTimer.Start();
            Activity.Start();
        }

        /// <summary>
        /// Mono minimizes a window only once it is on screen, so this waits for the shown window.
        /// </summary>
        private void Main_Shown(object sender, EventArgs e)
        {
            if (Program.ByAutorun) BeginInvoke(new MethodInvoker(delegate { WindowState = FormWindowState.Minimized; }));
        }

        /// <summary>
        /// Called on Activity's timer thread as well, so it hands itself to the UI thread.
        /// </summary>
        public void UpdateStatusText()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateStatusText));
                return;
            }
            if (Activity.IsActive) statusLabel.Text = "Connected with game";
            else if (Activity.Connecting) statusLabel.Text = "Connecting to game...";
            else statusLabel.Text = "Waiting for game...";
        }

        /// <summary>
        /// Activity has stopped for good, so the status line stays as set here.
        /// </summary>
        public void OnOutdatedVersion()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(OnOutdatedVersion));
                return;
            }
            statusTimer.Stop();
            statusLabel.Text = "Outdated version";
            MessageBox.Show(this, "The game needs a newer version of NFS:SA Booster.", "NFS:SA Booster", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void statusTimer_Tick(object sender, EventArgs e)
        {
            UpdateStatusText();
        }

        private void qualityBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Vinilizer.SetQuality((VinilizerQuality)qualityBox.SelectedItem);
        }

        private void autorunBox_CheckedChanged(object sender, EventArgs e)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Program.AutoRunKeyLoc))
            {
                if (autorunBox.Checked) key.SetValue(Program.AutoRunKeyName, Program.AutoRunKeyValue);
                else key.DeleteValue(Program.AutoRunKeyName, false);
            }
        }
    }
}
