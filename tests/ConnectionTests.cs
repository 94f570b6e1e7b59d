/*
 * Launches the built NFSSABooster.exe under mono, with HOME and XDG_CONFIG_HOME inside the test
 * folder, and plays the game's side of the file exchange. That side writes a heartbeat and a
 * required version, drops a command, and watches the program's combined console output and its
 * boosteractivity file. The single test walks the whole lifecycle: connect, render, lose the
 * connection once beats stop, and stop for good when a newer version is required.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace NFSSABooster.Tests
{
    /// <summary>
    /// The built program, run with mono as a user runs it, against a game side played here.
    /// </summary>
    public class ConnectionTests : TempFolders
    {
        readonly string Booster;
        readonly StringBuilder Output = new StringBuilder();
        readonly Process Program;
        int Beat;

        public ConnectionTests()
        {
            Booster = BPath.GetNFSSA(@"ngui-cache\booster\");
            Directory.CreateDirectory(Path.Combine(Root, "config", "NFSSABoster"));
            // A setup marker holding the game path, so Main_Load finds setup done and skips the
            // folder dialog.
            File.WriteAllText(Path.Combine(Root, "config", "NFSSABoster", "initialized"), BPath._MTAPath);
            Packs.Write(BPath.GetNFSSA(@"ngui-dprvd\") + "vinyls.pack",
                Packs.Entry("DATAFILE", "Plain;0 0 1 1 0 0 100 100 100 100 180 0"),
                Packs.Entry("Plain.layer1", Color.White));
            Packs.Write(BPath.GetNFSSA(@"ngui-dprvd\") + "decals.pack", Packs.Entry("1", Color.White, 256, 64));

            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NFSSABooster.exe") + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.EnvironmentVariables["HOME"] = Root;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Root, "config");
            Program = new Process { StartInfo = start };
            // Both stream handlers run on other threads, so appends and reads of Output share one
            // lock.
            Program.OutputDataReceived += (sender, e) => { lock (Output) Output.AppendLine(e.Data); };
            Program.ErrorDataReceived += (sender, e) => { lock (Output) Output.AppendLine(e.Data); };
            Program.Start();
            Program.BeginOutputReadLine();
            Program.BeginErrorReadLine();
        }

        public override void Dispose()
        {
            // The program does not exit on its own, so it is killed and awaited before the folder
            // is deleted.
            Program.Kill();
            Program.WaitForExit();
            base.Dispose();
        }

        /// <summary>
        /// Beats once a second, as the game script does, until the condition holds or time runs out.
        /// </summary>
        bool BeatUntil(Func<bool> condition, int seconds)
        {
            // Checks every 100 ms and beats on every tenth pass, so seconds = 30 gives 300 checks
            // and 30 beats with rising numbers; the check after the loop catches a condition met
            // during the final sleep.
            for (int i = 0; i < seconds * 10; i++)
            {
                if (condition()) return true;
                if (i % 10 == 0) File.WriteAllText(Booster + "scriptactivity", (++Beat).ToString());
                Thread.Sleep(100);
            }
            return condition();
        }

        bool Logged(string text)
        {
            lock (Output) return Output.ToString().Contains(text);
        }

        [Fact]
        public void ConnectsRendersDisconnectsAndRefusesANewerScript()
        {
            // Version 2 is required at first, which the program is expected to accept and then
            // connect.
            File.WriteAllText(Booster + "requiredversion", "2");
            Assert.True(BeatUntil(() => Logged("Watching for commands"), 30), Output.ToString());
            Assert.True(Logged("Connected with game"));

            File.WriteAllLines(Booster + "command", new[] { "paintjob", "false", "0 9 9", "Plain;150 150 150 150 180;120,9,9,100" });
            Assert.True(BeatUntil(() => File.Exists(Booster + "commandfinished"), 30), Output.ToString());
            Assert.Equal("ok", File.ReadAllText(Booster + "commandresult"));
            Assert.True(File.Exists(Booster + "VinilizerRT.dds"));

            // No beats are written here, for up to 15 seconds, until the program reports the
            // connection lost.
            for (int i = 0; i < 150 && !Logged("Lost connection with game"); i++) Thread.Sleep(100);
            Assert.True(Logged("Lost connection with game"), Output.ToString());

            // Raising the required version to 3 should stop the program: boosteractivity is read
            // after five seconds of beats, and seven more seconds of beats must leave it
            // unchanged.
            File.WriteAllText(Booster + "requiredversion", "3");
            BeatUntil(() => false, 5);
            string stopped = File.ReadAllText(Booster + "boosteractivity");
            BeatUntil(() => false, 7);
            Assert.Equal(stopped, File.ReadAllText(Booster + "boosteractivity"));
        }
    }
}
