/*
 * Serves texture requests from the game script through files in the booster folder: a
 * FileSystemWatcher reacts when a file named command is created, and CheckCommand reads it, builds
 * or fetches a DDS texture, and answers with commandresult and a commandfinished marker. Textures
 * are rendered by Vinilizer into the temp folder, converted to DXT3 DDS by an external nvdxt.exe
 * process, stored in TextureCache under a hash of the request, and moved into the booster folder.
 * Program starts and stops the watcher on connect and disconnect.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Drawing.Imaging;
using NFSSABooster.Forms;
using NFSSABooster.Properties;

namespace NFSSABooster
{
    class Commander
    {
        private static FileSystemWatcher Watcher;

        public static void StartWatcher()
        {
            Watcher = new FileSystemWatcher(BPath.GetNFSSA(@"ngui-cache\booster\"));
            Watcher.Created += Watcher_Created;
            Watcher.EnableRaisingEvents = true;
            // Clears any command file already present; only a file created from now on raises
            // Created and gets handled.
            File.Delete(BPath.GetNFSSA(@"ngui-cache\booster\") + "command");
            Console.WriteLine("Watching for commands...");
        }

        public static void StopWatcher()
        {
            Console.WriteLine("Stop watching for commands...");
            Watcher.EnableRaisingEvents = false;
            Watcher.Created -= Watcher_Created;
            Watcher.Dispose();
            Watcher = null;
        }

        private static void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            // Gives the writer a few milliseconds before the file is read; a read that still hits
            // a lock is retried by FileEx.ReadAllLines.
            Thread.Sleep(5);
            if (e.Name == "command")
                CheckCommand(false);
        }

        public static void CheckCommand(bool afterError)
        {
            // The finished marker of the previous command is removed first, so a marker seen from
            // here on belongs to this request.
            if (File.Exists(BPath.GetNFSSA(@"ngui-cache\booster\") + @"commandfinished")) FileEx.Delete(BPath.GetNFSSA(@"ngui-cache\booster\") + "commandfinished");
            string cmdfile = BPath.GetNFSSA(@"ngui-cache\booster\") + "command";
            if (File.Exists(cmdfile))
            {
                string[] cmd = new string[0];
                try
                {
                    // The first line names the command and all lines are passed whole to
                    // Vinilizer; an empty file makes cmd[0] throw and takes the failure path.
                    cmd = FileEx.ReadAllLines(cmdfile);
                    Console.WriteLine("Got command: " + cmd[0]);
                    string result = "";
                    if (cmd[0] == "paintjob")
                    {
                        // The key covers the quality setting and every line: with Quality giving
                        // "2" and lines paintjob, a and b, the MD5 is taken of "2paintjob a b", so
                        // any change in quality or arguments misses the cache.
                        string CacheName = Utility.GetMD5(Vinilizer.Quality.ToString() + string.Join(" ", cmd, 0, cmd.Length));
                        byte[] CachedData = TextureCache.GetCached(CacheName);
                        if (CachedData == null)
                        {
                            Vinilizer.CreatePaintjob(cmd);

                            // Waits until the rendered bitmap can be opened exclusively, meaning
                            // it is no longer being written; a missing file also ends the wait.
                            while (Utility.IsFileLocked(BPath.GetTemp("") + "VinilizerRT.bmp"))
                            {
                                Thread.Sleep(2);
                            }
                            Thread.Sleep(10);
                            Process Compresser = new Process();
                            Compresser.StartInfo.FileName = "nvdxt.exe";
                            // Compresses the temp bitmap with -dxt3 -quick into a DDS beside it,
                            // with no window and standard output redirected.
                            Compresser.StartInfo.Arguments = "-file \"" + BPath.GetTemp("") + "VinilizerRT.bmp\" -output \"" + BPath.GetTemp("") + "VinilizerRT.dds\" -dxt3 -quick";
                            Compresser.StartInfo.CreateNoWindow = true;
                            Compresser.StartInfo.RedirectStandardOutput = true;
                            Compresser.StartInfo.UseShellExecute = false;
                            Compresser.Start();
                            Compresser.PriorityClass = ProcessPriorityClass.BelowNormal;
                            Compresser.WaitForExit();
                            while (!Compresser.HasExited)
                            {
                                Thread.Sleep(1);
                            }
                            Compresser.Dispose();
                            // The DDS file existing is the only success test; the process exit
                            // code is not read.
                            if (File.Exists(BPath.GetTemp("") + "VinilizerRT.dds"))
                            {
                                // File.Move throws if the target exists, so the previous texture
                                // is deleted first; the bytes are cached before the move takes the
                                // file away.
                                FileEx.Delete(BPath.GetNFSSA(@"ngui-cache\booster\") + "VinilizerRT.dds");
                                TextureCache.Cache(CacheName, File.ReadAllBytes(BPath.GetTemp("") + "VinilizerRT.dds"));
                                FileEx.Move(BPath.GetTemp("") + "VinilizerRT.dds", BPath.GetNFSSA(@"ngui-cache\booster\") + "VinilizerRT.dds");
                                result = "ok";
                            }
                            else
                            {
                                result = "fail";
                            }
                            // The source bitmap is removed whether or not conversion worked.
                            FileEx.Delete(BPath.GetTemp("") + "VinilizerRT.bmp");
                        }
                        else
                        {
                            // A cache hit skips rendering and conversion and writes the
                            // decompressed DDS straight to the booster folder.
                            FileEx.WriteAllBytes(BPath.GetNFSSA(@"ngui-cache\booster\") + "VinilizerRT.dds", CachedData);
                            result = "ok";
                        }
                    }
                    else if (cmd[0] == "decals")
                    {
                        string CacheName = Utility.GetMD5(Vinilizer.Quality.ToString() + string.Join(" ", cmd, 0, cmd.Length));
                        byte[] CachedData = TextureCache.GetCached(CacheName);
                        if (CachedData == null)
                        {
                            // Same pipeline as paintjob, with a PNG source and DecalizerRT file
                            // names.
                            Vinilizer.CreateDecals(cmd);

                            while (Utility.IsFileLocked(BPath.GetTemp("") + "DecalizerRT.png"))
                            {
                                Thread.Sleep(2);
                            }
                            Thread.Sleep(10);
                            Process DXTRun = new Process();
                            DXTRun.StartInfo.FileName = "nvdxt.exe";
                            DXTRun.StartInfo.Arguments = "-file \"" + BPath.GetTemp("") + "DecalizerRT.png\" -output \"" + BPath.GetTemp("") + "DecalizerRT.dds\" -dxt3 -quick";
                            DXTRun.StartInfo.CreateNoWindow = true;
                            DXTRun.StartInfo.RedirectStandardOutput = true;
                            DXTRun.StartInfo.UseShellExecute = false;
                            DXTRun.Start();
                            DXTRun.PriorityClass = ProcessPriorityClass.BelowNormal;
                            DXTRun.WaitForExit();
                            while (!DXTRun.HasExited)
                            {
                                Thread.Sleep(1);
                            }
                            DXTRun.Dispose();
                            if (File.Exists(BPath.GetTemp("") + "DecalizerRT.dds"))
                            {
                                FileEx.Delete(BPath.GetNFSSA(@"ngui-cache\booster\") + "DecalizerRT.dds");
                                TextureCache.Cache(CacheName, File.ReadAllBytes(BPath.GetTemp("") + "DecalizerRT.dds"));
                                FileEx.Move(BPath.GetTemp("") + "DecalizerRT.dds", BPath.GetNFSSA(@"ngui-cache\booster\") + "DecalizerRT.dds");
                                result = "ok";
                            }
                            else
                            {
                                result = "fail";
                            }
                            Thread.Sleep(2);
                            FileEx.Delete(BPath.GetTemp("") + "DecalizerRT.png");
                        }
                        else
                        {
                            FileEx.WriteAllBytes(BPath.GetNFSSA(@"ngui-cache\booster\") + "DecalizerRT.dds", CachedData);
                            result = "ok";
                        }
                    }
                    // Any other first line leaves the result empty. The order matters to the
                    // reader on the other side: the request is removed, the result written, and
                    // only after a 30 ms pause is commandfinished created to signal that
                    // commandresult is ready.
                    FileEx.Delete(BPath.GetNFSSA(@"ngui-cache\booster\") + "command");
                    FileEx.WriteAllText(BPath.GetNFSSA(@"ngui-cache\booster\") + "commandresult", result);
                    Thread.Sleep(30);
                    FileStream z = File.Create(BPath.GetNFSSA(@"ngui-cache\booster\") + @"commandfinished");
                    z.Close();
                    z.Dispose();
                    Console.WriteLine("Command executed");
                }
                catch(Exception ex)
                {
                    // Logs time, message, source, help link, stack trace, failing method and the
                    // command lines to error.log in the temp folder, then reports fail through the
                    // same files and order as the success path.
                    string[] Error = { "---------------------------------------------------", (DateTime.Now.ToLongTimeString()), ex.Message, ex.Source, ex.HelpLink, ex.StackTrace, ex.TargetSite.Name, string.Join("\n", cmd, 0, cmd.Length), "\n" };
                    if (File.Exists(BPath.GetTemp("") + "error.log")) File.AppendAllLines(BPath.GetTemp("") + "error.log", Error);
                    else File.WriteAllLines(BPath.GetTemp("") + "error.log", Error);
                    FileEx.Delete(BPath.GetNFSSA(@"ngui-cache\booster\") + "command");
                    FileEx.WriteAllText(BPath.GetNFSSA(@"ngui-cache\booster\") + "commandresult", "fail");
                    Thread.Sleep(30);
                    FileStream fs2 = File.Create(BPath.GetNFSSA(@"ngui-cache\booster\") + @"commandfinished");
                    fs2.Close();
                    fs2.Dispose();
                    Console.WriteLine("Command failed");
                }
            }
        }
    }
}
