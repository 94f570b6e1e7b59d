using System.IO;
using System.Windows.Forms;

namespace NFSSABooster.Forms
{
    /// <summary>
    /// Says why the booster did not enable: the game folder lacks a data pack.
    /// </summary>
    public partial class Status : Form
    {
        public Status()
        {
            InitializeComponent();
            // Made on the UI thread, so that OnEnableBooster can hand the window to it.
            CreateHandle();
        }

        /// <summary>
        /// Called on Activity's timer thread. True when a pack is missing and the window shows.
        /// </summary>
        public bool OnEnableBooster()
        {
            string missing = "";
            foreach (string pack in new string[] { "vinyls.pack", "decals.pack" })
            {
                if (!File.Exists(BPath.GetNFSSA(@"ngui-dprvd\") + pack)) missing += "\n  ngui-dprvd\\" + pack;
            }
            if (missing == "") return false;
            BeginInvoke(new MethodInvoker(delegate
            {
                messageLabel.Text = "The game folder is missing:" + missing;
                Show();
            }));
            return true;
        }
    }
}
