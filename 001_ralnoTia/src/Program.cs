/*
 * Logs the start-up banner, prepares the database on the master station only, starts the services,
 * then parks the main thread forever so the process keeps running.
 */
using System;
using System.Configuration;
using System.Threading;
using uServe.Utils;
using ralnoTia.GlobalCache;
using ralnoTia.Service;

namespace ralnoTia
{
    /// <summary>
    /// Start of the net10.0 build: what App.OnStartup does, without WPF.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Logger.LogSystem(typeof(Program).Assembly);
            // bool.Parse throws when "master" is missing or not true/false, which stops start-up.
            if (bool.Parse(ConfigurationManager.AppSettings["master"]))
            {
                new DatabaseService().InitializeDatabaseIfNeeded();
            }
            SystemCache.ServiceSetup = new ServiceSetup();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
