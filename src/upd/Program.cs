using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace upd {
    class Program {
        static void Main(string[] args) {

            string fullDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            Process p = new Process();
            p.StartInfo.FileName = "upd.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;

            int tries = 0;
            // tries reaches 15 only if WiSE was still running at every poll, and the check below
            // reads that as a timeout.
            while (processIsRunning("WiSE") && tries < 15) {
                tries++;
                Thread.Sleep(500);
            }


            if (args.Length > 0) {
                if (args[0] == "-updater") {
                    
                    if (File.Exists(fullDir + @"\etc\_WiSE.exe") && File.Exists(fullDir + @"\etc\upd.lock")) {
                        string exePath = fullDir + @"\WiSE.exe";

                        if (tries < 15) {
                            // The old WiSE.exe must be removed first, because File.Move throws
                            // when the destination already exists.
                            File.Delete(fullDir + @"\WiSE.exe");
                        } else {
                            if (File.Exists(fullDir + @"\etc\_WiSE.exe")) {
                                File.Delete(fullDir + @"\etc\_WiSE.exe");
                            }
                            File.Create(fullDir + @"\etc\upd.fail");
                            Environment.Exit(0);
                        }

                        if (File.Exists(fullDir + @"\etc\_WiSE.exe")) {
                            File.Move(fullDir + @"\etc\_WiSE.exe", fullDir + @"\WiSE.exe");
                        } else {
                            File.Create(fullDir + @"\etc\upd.fail");
                            Environment.Exit(0);
                        }

                        // The success marker is written before upd.lock is deleted.
                        File.Create(fullDir + @"\etc\upd.ok").Close();
                        File.Delete(fullDir + @"\etc\upd.lock");

                        Process p3 = new Process();
                        p3.StartInfo.FileName = exePath;
                        // The relaunched WiSE receives -update as its argument.
                        p3.StartInfo.Arguments = "-update";
                        p3.Start();
                    } 
                }
            }
        }

        /// <summary>
        /// Returns true when any process with this name, given without the .exe extension, is
        /// found. It also prints the memory and CPU figures of each match to the console.
        /// </summary>
        static bool processIsRunning(string process) {
            Process[] pname = Process.GetProcessesByName(process);
            foreach (System.Diagnostics.Process item in pname) {
                Console.Clear();
                Console.WriteLine("Current physical memory : " + item.WorkingSet64.ToString());
                Console.WriteLine("Total processor time : " + item.TotalProcessorTime.ToString());
                Console.WriteLine("Virtual memory size : " + item.VirtualMemorySize64.ToString());
            }
            return pname.Length != 0;
        }
    }
}
