/*
 * Replaces the helper executable with a pending update in the working directory, then starts it
 * whether or not an update was applied.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace UPD
{
    public class Program
    {
        static void Main(string[] args)
        {
            string proc = "QRHelper.exe";
            string file = "QRHelper_UPD.exe";

            // The old file is removed only when an update waits, since File.Move throws if the
            // target exists.
            if (File.Exists(proc) && File.Exists(file))
            {
                File.Delete(proc);
            }

            if (File.Exists(file))
            {
                Console.WriteLine("Update QRHelper");
                File.Move(file, proc);
            }
            
            if (File.Exists(proc))
            {
                Console.WriteLine("Startup QRHelper");
                Process.Start(proc);
            }
            
        }
    }
}
