using System;
using System.Diagnostics;
using System.Linq;

namespace ralnoTia.Common
{
    public static class PythonCaller
    {
        /// <summary>
        /// Starts the Python interpreter with scriptArgs (the script path first) and then args,
        /// without waiting for it; a null argument is passed as "".
        /// </summary>
        public static void Call(string[] scriptArgs, string[] args)
        {
            var start = new ProcessStartInfo(OperatingSystem.IsWindows() ? "python" : "python3") { UseShellExecute = false };
            foreach (string a in scriptArgs.Concat(args)) start.ArgumentList.Add(a ?? "");
            Process.Start(start)?.Dispose();
        }
    }
}
