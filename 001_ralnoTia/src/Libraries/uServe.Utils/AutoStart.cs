using System;
using System.IO;
using Microsoft.Win32;

namespace uServe.Utils
{
    /// <summary>
    /// Starts the program with Windows: a value named after the executable under the current
    /// user's Run key. Elsewhere it only logs (use the system's service manager there).
    /// </summary>
    public static class AutoStart
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static void SetMeStart(bool enable)
        {
            try
            {
                if (!OperatingSystem.IsWindows())
                {
                    Logger.Info("Auto start is only handled on Windows");
                    return;
                }
                string exe = Environment.ProcessPath;
                string name = Path.GetFileNameWithoutExtension(exe);
                using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    if (enable) key.SetValue(name, "\"" + exe + "\"");
                    else key.DeleteValue(name, false);
                }
                Logger.Info((enable ? "Auto start on: " : "Auto start off: ") + exe);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
    }
}
