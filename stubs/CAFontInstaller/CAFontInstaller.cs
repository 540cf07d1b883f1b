// STAND-IN for CAFontInstaller.exe, the separate font installer program that PackageDownloader starts.
// It reads the list file given as /path="<file>" (one quoted folder a line) and copies the files of each
// folder into My Documents\LanriLio\Fonts\<that folder's name>, where InstallQueue looks for them.
// Each run is logged to %TEMP%\CAFontInstaller.log.
using System;
using System.IO;

namespace CAFontInstaller
{
    class Program
    {
        static void Main(string[] args)
        {
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "CAFontInstaller.log"), string.Join(" ", args) + Environment.NewLine);
            foreach (string arg in args)
            {
                if (!arg.StartsWith("/path=")) continue;
                foreach (string line in File.ReadAllLines(arg.Substring(6).Trim('"')))
                {
                    string folder = line.Trim().Trim('"');
                    if (folder.Length == 0) continue;
                    string target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        "LanriLio", "Fonts", Path.GetFileName(folder));
                    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        string copy = Path.Combine(target, file.Substring(folder.Length).TrimStart('/', '\\'));
                        Directory.CreateDirectory(Path.GetDirectoryName(copy));
                        File.Copy(file, copy, true);
                        Console.WriteLine("Installed " + copy);
                    }
                }
            }
        }
    }
}
