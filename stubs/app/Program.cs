// Stand-in for the program that an updater replaces and starts (WiSE.exe, QRHelper.exe):
// it only prints the arguments it was started with.
using System;

class Program {
    static void Main(string[] args) {
        Console.WriteLine("app started with: " + string.Join(" ", args));
    }
}
