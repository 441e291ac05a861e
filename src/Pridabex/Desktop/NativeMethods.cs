/*
 * Bindings to four user32 functions for finding, focusing, showing and raising windows. SW_Cmd
 * carries only the maximize code 3 for ShowWindow.
 */
using System;
using System.Runtime.InteropServices;

namespace Pridabex.Desktop
{
    public static class NativeMethods
    {
        public enum SW_Cmd
        {
            SW_MAXIMIZE = 3
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, SW_Cmd nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
