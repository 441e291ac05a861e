using Microsoft.Win32;
using Pridabex.Util;
using System.IO;

namespace Pridabex.Desktop
{
    public enum Softwares
    {
        WORDPAD,
        WINWORD,
        EXCEL,
        POWERPNT,
        IEXPLORE
    }

    public static class AppSearcher
    {
        private const string AppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";

        // The path that the registry's App Paths entry gives for the program; true only when the
        // file is there.
        public static bool TryGetSoftwarePath(Softwares software, out string path)
        {
            path = null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AppPaths + software + ".exe"))
            {
                if (key != null)
                {
                    path = (key.GetValue("") as string ?? "").Trim('"');
                }
            }

            return path.HasValue() && File.Exists(path);
        }
    }
}
