using Microsoft.Win32;

namespace Pridabex.Desktop
{
    // Locks the desktop through the Windows policy values of the current user: Task Manager
    // always, and with the flag the hot keys of the Win key (Win+D, Win+E, ...).
    public static class WinLock
    {
        private const string SystemPolicies = @"Software\Microsoft\Windows\CurrentVersion\Policies\System";
        private const string ExplorerPolicies = @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";

        public static void LockAll(bool winKeys)
        {
            WinLock.SetPolicy(SystemPolicies, "DisableTaskMgr", true);
            if (winKeys)
            {
                WinLock.SetPolicy(ExplorerPolicies, "NoWinKeys", true);
            }
        }

        public static void UnlockAll(bool winKeys)
        {
            WinLock.SetPolicy(SystemPolicies, "DisableTaskMgr", false);
            if (winKeys)
            {
                WinLock.SetPolicy(ExplorerPolicies, "NoWinKeys", false);
            }
        }

        private static void SetPolicy(string path, string name, bool on)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue(name, on ? 1 : 0, RegistryValueKind.DWord);
            }
        }
    }
}
