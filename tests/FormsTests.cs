/*
 * Builds the setup and main windows in-process and drives their controls through the internal
 * fields. Each test then checks what those controls change: the setup marker file, the static
 * render quality and the per-user Run registry value.
 */
using System.IO;
using Microsoft.Win32;
using NFSSABooster.Forms;
using Xunit;

namespace NFSSABooster.Tests
{
    public class FormsTests : TempFolders
    {
        [Fact]
        public void SetupStoresAnExistingGameFolder()
        {
            // Created so that the path typed in names an existing folder.
            Directory.CreateDirectory(BPath._MTAPath);
            using (Initial setup = new Initial())
            {
                // Shown first, since Button.PerformClick raises Click only on a control that can
                // be selected.
                setup.Show();
                setup.folderBox.Text = BPath._MTAPath;
                setup.okButton.PerformClick();
                Assert.Equal(System.Windows.Forms.DialogResult.OK, setup.DialogResult);
            }
            Assert.Equal(BPath._MTAPath, File.ReadAllText(BPath.GetTemp("") + "initialized"));
        }

        [Fact]
        public void QualityChoiceSetsTheRenderQuality()
        {
            using (Main main = new Main())
            {
                Assert.Equal(VinilizerQuality.HIGH, main.qualityBox.SelectedItem);
                main.qualityBox.SelectedItem = VinilizerQuality.MEDIUM;
                Assert.Equal(VinilizerQuality.MEDIUM, Vinilizer.Quality);
                // Put back to HIGH, since Vinilizer.Quality is static and the other tests expect
                // it.
                main.qualityBox.SelectedItem = VinilizerQuality.HIGH;
            }
        }

        [Fact]
        public void StartWithWindowsWritesAndRemovesTheRunValue()
        {
            using (Main main = new Main())
            {
                main.autorunBox.Checked = true;
                Assert.Equal(Program.AutoRunKeyValue, RunValue());
                main.autorunBox.Checked = false;
                Assert.Null(RunValue());
            }
        }

        private static object RunValue()
        {
            // Read apart from the form, so the check sees what autorunBox_CheckedChanged wrote;
            // the value comes back null once it has been deleted.
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(Program.AutoRunKeyLoc))
            {
                return run.GetValue(Program.AutoRunKeyName);
            }
        }
    }
}
