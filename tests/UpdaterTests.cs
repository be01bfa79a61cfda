using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Each test starts the built exe in a process of its own on a fresh folder, as a user does.
// One class, so that no two tests run at once: a process named WiSE is seen machine-wide.
public class UpdaterTests {
    static readonly string bin = AppDomain.CurrentDomain.BaseDirectory + "/";

    // A WiSE folder: upd.exe, an old WiSE.exe of a few bytes and the stand-in staged as etc/_WiSE.exe.
    static string WiseFolder(bool locked) {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir + "/etc");
        File.Copy(bin + "upd.exe", dir + "/upd.exe");
        File.WriteAllText(dir + "/WiSE.exe", "old");
        File.Copy(bin + "app.exe", dir + "/etc/_WiSE.exe");
        if (locked) {
            File.WriteAllText(dir + "/etc/upd.lock", "");
        }
        return dir;
    }

    // A QRHelper folder: qrupd.exe and an old QRHelper.exe of a few bytes.
    static string QrFolder() {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        File.Copy(bin + "qrupd.exe", dir + "/qrupd.exe");
        File.WriteAllText(dir + "/QRHelper.exe", "old");
        return dir;
    }

    // Runs the folder's exe under Mono; the output holds what the programs it starts print too.
    static string Run(string dir, string exe, string args) {
        var info = new ProcessStartInfo("mono", exe + " " + args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
        using (Process p = Process.Start(info)) {
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }

    // A native program named WiSE, a copy of sleep, running for the given seconds.
    static Process Wise(string dir, int seconds) {
        File.Copy("/bin/sleep", dir + "/WiSE");
        return Process.Start(dir + "/WiSE", seconds.ToString());
    }

    [Fact]
    public void SwapsStagedWiseAndStartsIt() {
        string dir = WiseFolder(true);
        string output = Run(dir, "upd.exe", "-updater");
        Assert.Equal(File.ReadAllBytes(bin + "app.exe"), File.ReadAllBytes(dir + "/WiSE.exe"));
        Assert.True(File.Exists(dir + "/etc/upd.ok"));
        Assert.False(File.Exists(dir + "/etc/upd.lock"));
        Assert.Contains("app started with: -update", output);
    }

    [Fact]
    public void WaitsForWiseToCloseThenSwaps() {
        string dir = WiseFolder(true);
        File.Delete(dir + "/WiSE.exe"); // the staged copy is installed even with no old WiSE.exe
        using (Wise(dir, 2)) {
            string output = Run(dir, "upd.exe", "-updater");
            Assert.Contains("Current physical memory", output);
            Assert.True(File.Exists(dir + "/etc/upd.ok"));
            Assert.Contains("app started with: -update", output);
        }
    }

    [Fact]
    public void GivesUpWhileWiseStillRuns() {
        string dir = WiseFolder(true);
        using (Process wise = Wise(dir, 12)) {
            string output = Run(dir, "upd.exe", "-updater");
            wise.Kill();
            Assert.False(File.Exists(dir + "/etc/_WiSE.exe"));
            Assert.True(File.Exists(dir + "/etc/upd.fail"));
            Assert.Equal("old", File.ReadAllText(dir + "/WiSE.exe"));
            Assert.True(File.Exists(dir + "/etc/upd.lock"));
            Assert.DoesNotContain("app started", output);
        }
    }

    [Fact]
    public void TouchesNothingWithoutLockOrUpdater() {
        string dir = WiseFolder(false);
        Run(dir, "upd.exe", "-updater");
        File.WriteAllText(dir + "/etc/upd.lock", "");
        Run(dir, "upd.exe", "-update");
        Assert.Equal("old", File.ReadAllText(dir + "/WiSE.exe"));
        Assert.True(File.Exists(dir + "/etc/_WiSE.exe"));
        Assert.Equal(2, Directory.GetFiles(dir + "/etc").Length);
    }

    [Fact]
    public void QrupdSwapsStagedHelperAndStartsIt() {
        string dir = QrFolder();
        File.Copy(bin + "app.exe", dir + "/QRHelper_UPD.exe");
        string output = Run(dir, "qrupd.exe", "");
        Assert.Equal(File.ReadAllBytes(bin + "app.exe"), File.ReadAllBytes(dir + "/QRHelper.exe"));
        Assert.False(File.Exists(dir + "/QRHelper_UPD.exe"));
        Assert.Contains("Update QRHelper\nStartup QRHelper\napp started with:", output);
    }

    [Fact]
    public void QrupdStartsHelperUnchangedWithoutUpdate() {
        string dir = QrFolder();
        File.Copy(bin + "app.exe", dir + "/QRHelper.exe", true);
        string output = Run(dir, "qrupd.exe", "");
        Assert.Equal(File.ReadAllBytes(bin + "app.exe"), File.ReadAllBytes(dir + "/QRHelper.exe"));
        Assert.DoesNotContain("Update QRHelper", output);
        Assert.Contains("Startup QRHelper\napp started with:", output);
    }
}
