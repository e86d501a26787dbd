using System;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using NLog.Config;
using NLog.Targets;
using LogLevel = NLog.LogLevel;

namespace uServe.Utils
{
    /// <summary>
    /// Static logging facade over NLog, configured in code: the console and one file a day under
    /// logs/ in the program's folder. Minimum level Info until UpdateLogLevel changes it. Never throws.
    /// </summary>
    public static class Logger
    {
        private static readonly NLog.Logger log;
        private static readonly LoggingRule rule;

        static Logger()
        {
            try
            {
                const string layout = "${longdate}|${level:uppercase=true}|${threadid}|${message}";
                var config = new LoggingConfiguration();
                var console = new ConsoleTarget("console") { Layout = layout };
                var file = new FileTarget("file")
                {
                    FileName = "${basedir}/logs/${shortdate}.log",
                    Layout = layout,
                    Encoding = System.Text.Encoding.UTF8,
                    MaxArchiveFiles = 30,
                };
                rule = new LoggingRule("*", LogLevel.Info, LogLevel.Fatal, console);
                rule.Targets.Add(file);
                config.LoggingRules.Add(rule);
                NLog.LogManager.Configuration = config;
            }
            catch (System.Exception ex)
            {
                Console.Error.WriteLine("Logger setup failed: " + ex);
            }
            log = NLog.LogManager.GetLogger("App");
        }

        public static void Trace(string message) => Log(LogLevel.Trace, message);
        public static void Debug(string message) => Log(LogLevel.Debug, message);
        public static void Info(string message) => Log(LogLevel.Info, message);
        public static void Warn(string message) => Log(LogLevel.Warn, message);
        public static void Error(string message) => Log(LogLevel.Error, message);

        /// <summary>Error level with the exception's type, message and stack trace.</summary>
        public static void Exception(System.Exception ex) => Log(LogLevel.Error, ex?.ToString() ?? "(null exception)");

        /// <summary>An "always visible" entry: written at error level, so no level setting hides it.</summary>
        public static void Exception(string message) => Log(LogLevel.Error, message);

        public static void Log(LogLevel level, string message)
        {
            try { log.Log(level ?? LogLevel.Info, message); }
            catch { }
        }

        /// <summary>Sets the minimum level at run time: "DEBUG", "INFO" (any NLog level name).</summary>
        public static void UpdateLogLevel(string level)
        {
            try
            {
                if (rule == null) return;
                rule.SetLoggingLevels(LogLevel.FromString(level.Trim()), LogLevel.Fatal);
                NLog.LogManager.ReconfigExistingLoggers();
                Info("Log level set to " + level);
            }
            catch (System.Exception ex)
            {
                Warn($"Unknown log level '{level}': {ex.Message}");
            }
        }

        /// <summary>Start-up banner: program name and version, OS, runtime, machine and folder.</summary>
        public static void LogSystem(Assembly assembly)
        {
            try
            {
                var name = assembly?.GetName();
                Info($"==== {name?.Name} {name?.Version} | {RuntimeInformation.OSDescription} {RuntimeInformation.OSArchitecture}"
                    + $" | {RuntimeInformation.FrameworkDescription} | {Environment.MachineName} | {AppContext.BaseDirectory} ====");
            }
            catch { }
        }

        /// <summary>One line per HTTP request: method and URL.</summary>
        public static void Route(HttpListenerRequest request)
        {
            try { Info($"{request.HttpMethod} {request.Url}"); }
            catch { }
        }
    }
}
