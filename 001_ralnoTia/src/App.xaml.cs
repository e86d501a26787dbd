/*
 * Starts the application, keeps it to one running instance and handles its tray menu. OnStartup
 * takes a named mutex: a later launch only starts the executable named by the "app" setting and
 * shuts down. The first instance initializes the database when "master" is true, shows the splash
 * screen on its own thread and builds ServiceSetup into SystemCache. It then starts that
 * executable and hooks exit and exception events. Menu handlers set autostart, reload caches, run
 * migrations after a backup, and flip switch items whose two header texts come from
 * SwitchLabelAttribute through _switchLabels. OnExit and ProcessExit each dispose the metrics
 * collector if the other has not.
 */
using H.NotifyIcon;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.GlobalCache;
using ralnoTia.Service;

namespace ralnoTia
{
    /// <summary>
    /// Marks a const string whose value is the Name of a tray menu item; the two labels are that
    /// item's header texts, and CreateSwitchLabels pairs them so each one maps to the other.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class SwitchLabelAttribute : Attribute
    {
        public string OnLabel { get; }
        public string OffLabel { get; }

        public SwitchLabelAttribute(string onLabel, string offLabel)
        {
            OnLabel = onLabel;
            OffLabel = offLabel;
        }
    }

    public partial class App : Application
    {
        /// <summary>
        /// Resolved from the "Taskbar" resource in OnStartup; GetMenuItem searches its context
        /// menu, so the switch handlers depend on startup having reached that point.
        /// </summary>
        private TaskbarIcon _taskbar;
        private DatabaseService _databaseService;
        /// <summary>
        /// Set only when IsMaster is true and ServiceSetup.MetricsCollector is non-null; set back
        /// to null after disposal so the second exit path skips it.
        /// </summary>
        private MetricsCollector _metricsCollector;
        
        /// <summary>
        /// The header in the menu markup must match one of these two texts exactly, because
        /// Switch_Handler looks the current header up in _switchLabels and the lookup throws for
        /// any other text.
        /// </summary>
        [SwitchLabel("Switch to New Report", "Switch to Old Report")]
        const string SwitchReport = "SwitchReport";
        [SwitchLabel("Profiler ON", "Profiler OFF")]
        const string SwitchProfiler = "SwitchProfiler";
        [SwitchLabel("Log DEBUG", "Log INFO")]
        const string SwitchLog = "SwitchLog";
        /// <summary>
        /// Switch name to a two-entry map from each label to its opposite, e.g. "SwitchLog" maps
        /// "Log DEBUG" to "Log INFO" and "Log INFO" to "Log DEBUG".
        /// </summary>
        readonly Dictionary<string, Dictionary<string, string>> _switchLabels;

        [DllImport("user32", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
        static extern IntPtr FindWindow(string cls, string win);
        [DllImport("user32", EntryPoint = "SetForegroundWindow")]
        static extern IntPtr SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32", EntryPoint = "IsIconic")]
        static extern bool IsIconic(IntPtr hWnd);
        [DllImport("user32", EntryPoint = "OpenIcon")]
        static extern bool OpenIcon(IntPtr hWnd);
        /// <summary>
        /// Read once from the "master" app setting when App is constructed; bool.Parse accepts only
        /// "true" or "false", ignoring case. It gates database initialization and pickup of the
        /// metrics collector.
        /// </summary>
        private bool IsMaster { get; set; } = bool.Parse(ConfigurationManager.AppSettings["master"]);

        
        /// <summary>
        /// Owned for the whole run by the first instance; set to null in a second instance so
        /// OnExit never releases a mutex this process does not own, which ReleaseMutex would reject
        /// with an exception.
        /// </summary>
        private Mutex _instanceMutex = null;

        public App()
        {
            // Built in the constructor so the map exists before any tray menu click can reach
            // Switch_Handler.
            _switchLabels = CreateSwitchLabels();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                Logger.LogSystem(typeof(App).Assembly);

                //开启DEBUG才会显示log
                Logger.Info("Running DEBUG build. Enabling DEBUG level and profiler automatically.");
                Logger.UpdateLogLevel("DEBUG");
                Profiler.Disabled = false;

                // Profiler.Start here and Profiler.Print near the end of the try block bracket the
                // startup work for profiling.
                Profiler.Start();

                // "../" resolves against the current working directory, not the executable's
                // folder, and the "app" setting is appended to it by plain string concatenation.
                string appPath = new DirectoryInfo("../").FullName;
                Process Proc = new Process();
                Proc.StartInfo.FileName = appPath + ConfigurationManager.AppSettings["app"];

                // initiallyOwned is true, but ownership is granted only when createdNew is true;
                // if another process already holds the name, createdNew is false and this launch
                // takes the branch below.
                _instanceMutex = new Mutex(true, "uServeServer", out bool createdNew);
                if (!createdNew)
                {
                    if (File.Exists(Proc.StartInfo.FileName))
                    {
                        Proc.Start();
                    }
                    // Dropped so OnExit's ReleaseMutex and Dispose calls are skipped for a mutex
                    // this process never owned.
                    _instanceMutex = null;
                    Application.Current.Shutdown();
                    // Returning here skips the database, splash and service setup, and skips
                    // base.OnStartup.
                    return;
                }

                // Initialize database before the database check
                if (IsMaster)
                {
                    // On failure InitializeDatabase shows a message and ends the process, so
                    // nothing below runs without a database.
                    InitializeDatabase();
                }

                // Create and run the splash screen on a separate thread
                Thread splashThread = new Thread(() =>
                {
                    SplashScreenWindow.window = new SplashScreenWindow();
                    SplashScreenWindow.window.Show();
                    SplashScreenWindow.window.Activate();
                    
                    System.Windows.Threading.Dispatcher.Run();
                });
                
                // A WPF window needs an STA thread, and Dispatcher.Run gives the splash its own
                // message loop so it stays responsive while ServiceSetup is built on this thread.
                // As a background thread it does not keep the process alive.
                splashThread.SetApartmentState(ApartmentState.STA);
                splashThread.IsBackground = true;
                splashThread.Start();
                
                // The splash screen polls ServiceSetup.initialed and closes itself once it becomes
                // true, so building ServiceSetup here is what ends the splash.
                SystemCache.ServiceSetup = new ServiceSetup();

                if (File.Exists(Proc.StartInfo.FileName))
                {
                    Proc.Start();
                }

                // Initialize and start the metrics collector
                _taskbar = (TaskbarIcon)FindResource("Taskbar");
                if (IsMaster && ServiceSetup.MetricsCollector != null)
                {
                    _metricsCollector = ServiceSetup.MetricsCollector;
                    Logger.Info("Metrics collector reference initialized in App.xaml.cs");
                }
 

                // ProcessExit also fires when the process ends through Environment.Exit, as
                // Exit_Click does, so the collector and schedulers are cleaned up on that path
                // too.
                AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;


                Profiler.Print();

                // Only reached when every step above succeeded; an exception anywhere in the try
                // block instead lands in the catch.
                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                // Any startup exception is logged and the application shuts down with exit code 1.
                Application.Current.Shutdown(1);
            }
        }

        // Event handler for when the process is exiting
        private void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            Logger.Info("Process is exiting...");
            
            // Ensure we clean up resources
            if (_metricsCollector != null)
            {
                try
                {
                    Logger.Info("Disposing metrics collector on process exit");
                    _metricsCollector.Dispose();
                    _metricsCollector = null;
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
            }
            
            // Runs whether or not a metrics collector was held, so scheduled jobs are cleared on
            // every process exit.
            ServiceSetup.Clearscheduler();
        }

        // Event handler for unhandled exceptions
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only Exception objects are logged, and only their message; the handler does not stop
            // the runtime from terminating.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Logger.Exception("发生未处理的异常：" + ex.Message);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Logger.Info("Application is exiting...");
            
            // Stop the metrics collector
            if (_metricsCollector != null)
            {
                try
                {
                    Logger.Info("Disposing metrics collector on application exit");
                    _metricsCollector.Dispose();
                    _metricsCollector = null;
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
            }
            
            // Release comes before Dispose; the null-conditional calls do nothing in a second
            // instance, where the field was cleared during startup.
            _instanceMutex?.ReleaseMutex();
            _instanceMutex?.Dispose();
            _instanceMutex = null;
            _taskbar?.Dispose();
            base.OnExit(e);
        }

        void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the process at once, so the icon is collapsed first to take it
            // off the notification area.
            _taskbar.Visibility = Visibility.Collapsed;
            Environment.Exit(0);
        }

        /// <summary>
        /// Creates DatabaseService, keeps it in _databaseService and runs
        /// InitializeDatabaseIfNeeded. Any exception is logged, shown in a modal message box, and
        /// ends the process with exit code 1.
        /// </summary>
        private void InitializeDatabase()
        {
            try
            {
                _databaseService = new DatabaseService();
                _databaseService.InitializeDatabaseIfNeeded();
            }
            catch (Exception ex)
            {
                Logger.Exception($"Failed to initialize database: {ex.Message}");
                string errorMessage = $"A critical error occurred during database initialization. The application will now exit.\n\n" +
                                      $"Please verify the following:\n" +
                                      $"1. Database connection settings are correct.\n" +
                                      $"2. The initialization script is present in the 'Migrations/init' folder.\n\n" +
                                      $"Error details: {ex.Message}";
                MessageBox.Show(errorMessage, "Database Initialization Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(1);
            }
        }

        void Auto_Click(object sender, RoutedEventArgs e)
        {
            AutoStart.SetMeStart(true);
        }

        void Manual_Click(object sender, RoutedEventArgs e)
        {
            AutoStart.SetMeStart(false);
        }

        void Reload_Click(object sender, RoutedEventArgs e)
        {
            // Lets the cached data be rebuilt on demand from the tray without restarting.
            InitCacheList.InitCache();
        }

        /// <summary>
        /// Backs up the database, lists pending migration scripts, asks for confirmation with a
        /// preview, then runs DataUpdateService.Start on the thread pool while a small window shows
        /// progress. Being async void, it catches every exception itself and shows it in a message
        /// box.
        /// </summary>
        private async void DB_Update_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Run backup first
                AutoBackup backupService = new AutoBackup();
                // The backup runs before the pending scripts are checked, so it happens even when
                // nothing is pending or the user cancels.
                backupService.RunBackup();

                // Scripts are taken from a Migrations folder under the executable's base
                // directory, unlike the working-directory path used in OnStartup.
                string migrationsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Migrations");
                DataUpdateService _dataUpdateService = new DataUpdateService(migrationsPath);

                // Preview what scripts would be executed
                var scriptsToExecute = _dataUpdateService.GetScriptsToExecute();
                
                if (scriptsToExecute.Count == 0)
                {
                    await Task.Run(() => MessageBox.Show("No new scripts to execute. The database is already up to date.", 
                        "Information", MessageBoxButton.OK, MessageBoxImage.Information));
                    return;
                }

                // Prepare preview message
                string message = $"Found {scriptsToExecute.Count} script(s) to execute:\n\n";
                // The preview lists at most 10 names; with 14 pending scripts it shows the first
                // 10 followed by "(and 4 more)".
                if (scriptsToExecute.Count <= 10)
                {
                    message += string.Join("\n", scriptsToExecute);
                }
                else
                {
                    message += string.Join("\n", scriptsToExecute.Take(10));
                    message += $"\n...\n(and {scriptsToExecute.Count - 10} more)";
                }
                message += $"\n\nTotal scripts to execute: {scriptsToExecute.Count}";
                message += "\n\nDo you want to proceed with the database update?";

                // Show confirmation in a background thread
                var result = await Task.Run(() => MessageBox.Show(message, "Confirm Database Update", 
                    MessageBoxButton.OKCancel, MessageBoxImage.Question));

                // Only OK proceeds; Cancel or closing the dialog shows the cancelled message.
                if (result == MessageBoxResult.OK)
                {
                    // Create a non-blocking updating window
                    var updatingWindow = new Window
                    {
                        Title = "Database Update",
                        Width = 300,
                        Height = 100,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        WindowStyle = WindowStyle.ToolWindow,
                        Content = new Label { Content = "Updating...", HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
                    };

                    // Show is non-modal, so the UI thread is free while the update runs and the
                    // window is closed once Start returns.
                    updatingWindow.Show();
                    
                    // Run the update in a background thread
                    var (success, skippedScripts) = await Task.Run(() => _dataUpdateService.Start());
                    
                    // Close the updating window
                    updatingWindow.Close();

                    // When success is false, the returned skipped-script list is shown instead,
                    // capped at 10 names in the same way as the preview.
                    if (success)
                    {
                        MessageBox.Show("Database update completed successfully.", "Success", 
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // Show skipped scripts if any
                        string skippedMessage = "Database update completed with some scripts skipped:\n\n";
                        if (skippedScripts.Count <= 10)
                        {
                            skippedMessage += string.Join("\n", skippedScripts);
                        }
                        else
                        {
                            skippedMessage += string.Join("\n", skippedScripts.Take(10));
                            skippedMessage += $"\n...\n(and {skippedScripts.Count - 10} more)";
                        }
                        skippedMessage += $"\n\nTotal skipped scripts: {skippedScripts.Count}";
                        
                        MessageBox.Show(skippedMessage, "Warning", 
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    MessageBox.Show("Database update cancelled.", "Cancelled", 
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error updating database: {ex.Message}", "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void Application_LoadCompleted(object sender, NavigationEventArgs e)
        {
            
        }
        static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logs only the message of an Exception object; other exception objects are ignored.
            Exception ex = e.ExceptionObject as Exception;

            if (ex != null)
            {
              
                Logger.Exception(ex.Message);
            }

        }

        /// <summary>
        /// Const fields are static literal fields, so GetFields with the Static flag returns them
        /// and GetValue(null) yields each constant's value, which becomes the key.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> CreateSwitchLabels()
        {
            var labels = new Dictionary<string, Dictionary<string, string>>();

            var fields = typeof(App).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (var field in fields)
            {
                var attribute = field.GetCustomAttribute<SwitchLabelAttribute>();
                if (attribute != null)
                {
                    string name = (string)field.GetValue(null);
                    labels[name] = new Dictionary<string, string>
                    {
                        { attribute.OnLabel, attribute.OffLabel },
                        { attribute.OffLabel, attribute.OnLabel }
                    };
                }
            }

            return labels;
        }

        private SwitchLabelAttribute GetLabelAttribute(string switchName)
        {
            // Looks the field up by its name while callers pass the constant's value, which works
            // because each switch constant's value equals its own field name.
            var attribute = typeof(App).GetField(switchName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetCustomAttribute<SwitchLabelAttribute>();
            return attribute;
        }

        /// <summary>
        /// The action receives the header as it was before the click, and the header is then
        /// replaced by its paired label. Clicking "Profiler OFF" sets Profiler.Disabled to true and
        /// the item then reads "Profiler ON". If no item has that name, nothing happens.
        /// </summary>
        private void Switch_Handler(string switchType, Action<string> action)
        {
            MenuItem menuItem = GetMenuItem(switchType);
            if (menuItem != null)
            {
                string currentLabel = menuItem.Header.ToString();
                action(currentLabel);

                menuItem.Header = _switchLabels[switchType][currentLabel];
                Logger.Info($"Button clicked: {currentLabel}");
            }
        }

        private void Switch_Report(object sender, RoutedEventArgs e)
        {
            // Clicking "Switch to Old Report", the OffLabel, sets UseOldReport to true; any other
            // header sets it to false.
            Switch_Handler(SwitchReport, label => SystemCache.UseOldReport = label.Equals(GetLabelAttribute(SwitchReport).OffLabel));
        }

        private void Switch_Profiler(object sender, RoutedEventArgs e)
        {
            Switch_Handler(SwitchProfiler, label => Profiler.Disabled = label.Equals(GetLabelAttribute(SwitchProfiler).OffLabel));
        }

        private void Switch_Log(object sender, RoutedEventArgs e)
        {
            // The second word of the header becomes the log level: clicking "Log DEBUG" sets
            // DEBUG, and the item then reads "Log INFO".
            Switch_Handler(SwitchLog, label => Logger.UpdateLogLevel(label.Split(' ')[1]));
        }

        private MenuItem GetMenuItem(string name)
        {
            // Only top-level context menu items are searched, comparing each item's Name to the
            // switch constant's value.
            foreach (var item in _taskbar.ContextMenu.Items)
            {
                MenuItem menuItem = item as MenuItem;
                if (string.Equals(menuItem.Name, name))
                {
                    return menuItem;
                }
            }
            return null;
        }
    }
}
