/*
 * Checks the folder typed on the first-run form and, when it exists, writes it to the marker file,
 * which Main_Load reads back as the game path on later starts.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace NFSSABooster.Forms
{
    /// <summary>
    /// First-run setup: asks for the game folder and stores it in the "initialized" marker.
    /// </summary>
    public partial class Initial : Form
    {
        public Initial()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string folder = folderBox.Text.Trim();
            if (folder == "" || !Directory.Exists(folder))
            {
                MessageBox.Show(this, "Enter the game folder, the one that holds mods\\deathmatch\\resources.", "NFS:SA Booster", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            File.WriteAllText(BPath.GetTemp("") + "initialized", folder);
            // Setting DialogResult closes the modal dialog with OK; any other result makes
            // Main_Load close the main window.
            DialogResult = DialogResult.OK;
        }
    }
}
