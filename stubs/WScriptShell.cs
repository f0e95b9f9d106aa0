/*
 * Stand-in for the WScript.Shell COM object, which Mono lacks; built into the installer only off
 * Windows. Only the members that Install calls: Save writes the shortcut's values to the file at
 * its path as plain text, one Name=value a line.
 */
using System.IO;

namespace WScript
{
    internal class Shell
    {
        public Shortcut CreateShortcut(string path)
        {
            return new Shortcut { Path = path };
        }
    }

    internal class Shortcut
    {
        public string Path { get; set; }
        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            File.WriteAllLines(Path, new[]
            {
                "TargetPath=" + TargetPath,
                "WorkingDirectory=" + WorkingDirectory,
                "Description=" + Description,
                "IconLocation=" + IconLocation
            });
        }
    }
}
