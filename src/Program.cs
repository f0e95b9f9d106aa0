/*
 * Installs a desktop client for the current user from a single Windows Forms window. The
 * constructor builds the form. Clicking the button runs Install, which writes embedded resources
 * into a per-user folder, creates two shortcuts through the WScript.Shell COM object, registers an
 * uninstall entry under HKCU, and can start the copied launcher. On success the same button is
 * rewired to close the form. On any exception it is re-enabled so the whole sequence can be tried
 * again.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

internal class Installer : Form
{
    /// <summary>
    /// Per-user location under LocalApplicationData\Programs. Every copied file, the shortcuts'
    /// working directory and the registry InstallLocation all point here.
    /// </summary>
    private readonly string destination = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Lanlador Cloud");
    private readonly Button install;
    private readonly CheckBox launch;
    private readonly Label status;

    /// <summary>
    /// WinForms and the WScript.Shell COM object used in Install need a single-threaded apartment.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(new Installer());
    }

    private Installer()
    {
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        Text = "Install Lanlador Cloud";
        ClientSize = new Size(600, 370);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        Font = new Font("Segoe UI", 10F);
        BackColor = Color.FromArgb(244, 247, 252);
        Controls.Add(new Label
        {
            Text = "Lanlador Cloud",
            Location = new Point(30, 25),
            Size = new Size(540, 45),
            Font = new Font("Segoe UI", 24F, FontStyle.Bold),
            ForeColor = Color.FromArgb(7, 27, 61)
        });
        Controls.Add(new Label
        {
            Text = "Truck operations and invoicing in one shared workspace.\n\n• Personal employee login and access permissions\n• Shared records, email signatures and company profit\n• Updated interface loads from your company website\n\nWindows 10/11 · Microsoft WebView2 Runtime · Internet required\nYour existing Lanlador Desk data remains on this PC.",
            Location = new Point(32, 85),
            Size = new Size(530, 185)
        });
        launch = new CheckBox { Text = "Open Lanlador Cloud after installing", Checked = false, Location = new Point(32, 285), Size = new Size(330, 30) };
        Controls.Add(launch);
        install = new Button { Text = "Install for this user", Location = new Point(365, 282), Size = new Size(200, 38) };
        install.Click += Install;
        Controls.Add(install);
        status = new Label { Text = "Version 2.1.0 · app.company.example", Location = new Point(32, 335), Size = new Size(530, 25), ForeColor = Color.DimGray };
        Controls.Add(status);
    }

    private void Install(object sender, EventArgs args)
    {
        // Disabled while working so a second click cannot start an overlapping install.
        install.Enabled = false;
        try
        {
            // CreateDirectory does nothing when the folder already exists, and File.Create below
            // truncates existing files, so a rerun overwrites an earlier install.
            Directory.CreateDirectory(destination);
            var program = Path.Combine(destination, "LanladorCloud.exe");
            // Resource names must match the manifest names exactly. A missing one yields a null
            // stream, CopyTo then throws, and the catch reports it, leaving any files already
            // written in place.
            using (var source = Assembly.GetExecutingAssembly().GetManifestResourceStream("launcher"))
            using (var target = File.Create(program)) source.CopyTo(target);
            using (var source = Assembly.GetExecutingAssembly().GetManifestResourceStream("uninstall"))
            using (var target = File.Create(Path.Combine(destination, "Uninstall.ps1"))) source.CopyTo(target);

            // Late-bound through dynamic, so the shortcut calls below need no COM interop
            // reference.
            dynamic shell = Activator.CreateInstance(Type.GetType("WScript.Shell") ?? Type.GetTypeFromProgID("WScript.Shell"));
            // The loader resource is chosen by this installer's bitness, so a 64-bit process
            // copies loader64. Either one is written under the same file name, WebView2Loader.dll.
            foreach (var runtimeFile in new[]
            {
                new[] {"webviewcore", "Microsoft.Web.WebView2.Core.dll"},
                new[] {"webviewforms", "Microsoft.Web.WebView2.WinForms.dll"},
                new[] {"webviewlicense", "WebView2-LICENSE.txt"},
                new[] {Environment.Is64BitProcess ? "loader64" : "loader32", "WebView2Loader.dll"}
            })
            using (var source = Assembly.GetExecutingAssembly().GetManifestResourceStream(runtimeFile[0]))
            using (var target = File.Create(Path.Combine(destination, runtimeFile[1]))) source.CopyTo(target);
            foreach (var shortcutPath in new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Lanlador Cloud.lnk"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Lanlador Cloud.lnk")
            })
            {
                dynamic shortcut = shell.CreateShortcut(shortcutPath);
                shortcut.TargetPath = program;
                shortcut.WorkingDirectory = destination;
                shortcut.Description = "Lanlador cloud truck operations and invoicing";
                // The ",0" suffix selects the first icon embedded in the launcher.
                shortcut.IconLocation = program + ",0";
                shortcut.Save();
            }

            // CreateSubKey opens the key if it already exists, so reinstalling overwrites these
            // values rather than adding a second entry.
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\LanladorCloud"))
            {
                key.SetValue("DisplayName", "Lanlador Cloud");
                key.SetValue("DisplayVersion", "2.1.0");
                key.SetValue("Publisher", "Lanlador Logistics");
                key.SetValue("InstallLocation", destination);
                key.SetValue("DisplayIcon", program);
                // The script path is quoted so spaces in the folder name survive. Bypass lets the
                // script run regardless of the user's execution policy.
                key.SetValue("UninstallString", "powershell.exe -NoProfile -WindowStyle Hidden -ExecutionPolicy Bypass -File \"" + Path.Combine(destination, "Uninstall.ps1") + "\"");
                // These DWORD flags hide the Modify and Repair options for this entry in the
                // Windows installed-apps list.
                key.SetValue("NoModify", 1);
                key.SetValue("NoRepair", 1);
            }
            status.Text = "Installed. Sign in with your own Lanlador employee account.";
            // The launcher starts only after the files, shortcuts and registry entry are all in
            // place.
            if (launch.Checked) Process.Start(program);
            launch.Enabled = false;
            install.Text = "Done";
            install.Enabled = true;
            // The Install handler is removed before the close handler is added, so the next click
            // only closes the form.
            install.Click -= Install;
            install.Click += (s, e) => Close();
        }
        catch (Exception ex)
        {
            // Only the button is restored. The status text and the checkbox keep their current
            // state.
            install.Enabled = true;
            MessageBox.Show(ex.Message, "Lanlador Cloud Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
