using System;

namespace uServe.Utils
{
    /// <summary>A logger named after one class (the NLog logger of that type's full name).</summary>
    public class LogHelper
    {
        private readonly NLog.Logger log;

        public LogHelper(Type type)
        {
            log = NLog.LogManager.GetLogger(type?.FullName ?? "App");
        }
    }
}
