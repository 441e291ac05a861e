using Pridabex.Config;
using Pridabex.LIMS.Auth;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Pridabex.LIMS
{
    public static class Global
    {
        public static AppConfig Config { get; set; }
        public static Session Session { get; set; }

        // Starts an application in the current folder, the experiment's work folder once a user
        // works.
        public static void StartProcess(string path)
        {
            Process.Start(new ProcessStartInfo(path) { WorkingDirectory = Directory.GetCurrentDirectory() });
        }

        // Puts the lock screen aside, so that the user can work in the applications behind it.
        public static void SwitchProcess(IntPtr handle)
        {
            Form form = Control.FromHandle(handle) as Form;
            if (form != null)
            {
                form.WindowState = FormWindowState.Minimized;
            }
        }
    }
}
