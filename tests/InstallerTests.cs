/*
 * One test a job of the installer, through the real Installer form, reached by reflection. Mono
 * reads HOME once a process, so tests/run starts each test in a process with its own HOME and
 * current directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// Drives the real Installer form through its private fields, reached by reflection, and checks
/// what each click leaves behind: files in the destination folder, shortcuts, the uninstall
/// registry key, a running client process, an error dialog and the uninstall script's effect. Each
/// test reads the destination path from the form itself, so the assertions follow wherever the form
/// chooses to install.
/// </summary>
public class InstallerTests
{
    /// <summary>
    /// Passing true lets Activator use a non-public constructor, so Installer need not expose one.
    /// </summary>
    private readonly Form form = (Form)Activator.CreateInstance(Assembly.Load("Installer").GetType("Installer"), true);
    private readonly string desktopShortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Lanlador Cloud.lnk");

    public InstallerTests()
    {
        form.Show();
    }

    private T Field<T>(string name)
    {
        // If no private instance field has this name, GetField returns null and the call throws,
        // failing the test.
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    private string Program => Path.Combine(Field<string>("destination"), "LanladorCloud.exe");

    [Fact]
    public void Install()
    {
        Field<Button>("install").PerformClick();

        // The expected names are already in ordinal order, so the sequences compare item by item;
        // any extra or missing file fails.
        Assert.Equal(new[] { "LanladorCloud.exe", "Microsoft.Web.WebView2.Core.dll", "Microsoft.Web.WebView2.WinForms.dll", "Uninstall.ps1", "WebView2-LICENSE.txt", "WebView2Loader.dll" },
            Directory.GetFiles(Field<string>("destination")).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
        // The second path resolves against the current directory, so the installer must also write
        // a shortcut there.
        foreach (var shortcut in new[] { desktopShortcut, Path.GetFullPath("Lanlador Cloud.lnk") })
            Assert.Contains("TargetPath=" + Program, File.ReadAllLines(shortcut));
        using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\LanladorCloud"))
        {
            // Exactly eight values are required, so adding or dropping one fails the test.
            Assert.Equal(8, key.ValueCount);
            Assert.Equal(Field<string>("destination"), key.GetValue("InstallLocation"));
            Assert.Contains(Path.Combine(Field<string>("destination"), "Uninstall.ps1"), (string)key.GetValue("UninstallString"));
        }
        Assert.Equal("Installed. Sign in with your own Lanlador employee account.", Field<Label>("status").Text);
        Assert.Equal("Done", Field<Button>("install").Text);
    }

    [Fact]
    public void Launch()
    {
        Field<CheckBox>("launch").Checked = true;
        Field<Button>("install").PerformClick();

        Process client = null;
        // The loop polls at most 50 times, sleeping 100 ms after each miss, so it waits about five
        // seconds. It finds the client by reading /proc/<id>/cmdline, which works only on Linux.
        for (var tries = 0; client == null && tries < 50; tries++, Thread.Sleep(100))
            client = Process.GetProcesses().FirstOrDefault(process => File.Exists("/proc/" + process.Id + "/cmdline") && File.ReadAllText("/proc/" + process.Id + "/cmdline").Contains(Program));
        Assert.NotNull(client);
        // Killing the client keeps the launched process from outliving the test.
        client.Kill();
    }

    [Fact]
    public void Done()
    {
        Field<Button>("install").PerformClick();
        // After a successful install the button reads Done, and a second click must dispose the
        // form.
        Field<Button>("install").PerformClick();

        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void ErrorPath()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Field<string>("destination")));
        // A plain file at the destination path makes creating that folder fail. Creating the
        // parent first lets this write succeed.
        File.WriteAllText(Field<string>("destination"), "");
        var shown = false;
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        // The timer closes any open form titled Lanlador Cloud Setup. If that dialog blocks the
        // click, this lets the click return.
        timer.Tick += (sender, args) =>
        {
            var box = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.Text == "Lanlador Cloud Setup");
            if (box != null) { shown = true; box.Close(); }
        };
        timer.Start();
        Field<Button>("install").PerformClick();
        timer.Stop();

        Assert.True(shown);
        // After an error the button must be enabled again, so the retry below can succeed once the
        // blocking file is gone.
        Assert.True(Field<Button>("install").Enabled);
        File.Delete(Field<string>("destination"));
        Field<Button>("install").PerformClick();
        Assert.True(File.Exists(Program));
    }

    [Fact]
    public void Uninstall()
    {
        Field<Button>("install").PerformClick();

        // UseShellExecute false starts pwsh directly. The script path is quoted in case it
        // contains spaces.
        using (var pwsh = Process.Start(new ProcessStartInfo("pwsh", "-NoProfile -File \"" + Path.Combine(Field<string>("destination"), "Uninstall.ps1") + "\"") { UseShellExecute = false }))
        {
            pwsh.WaitForExit();
            Assert.Equal(0, pwsh.ExitCode);
        }
        Assert.False(Directory.Exists(Field<string>("destination")));
        Assert.False(File.Exists(desktopShortcut));
    }
}
