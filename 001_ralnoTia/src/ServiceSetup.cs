/*
 * Starts the application's background services in a fixed order when a ServiceSetup is
 * constructed. The constructor first runs a registration check that can end the process. It then
 * loads entity metadata and the cache, and starts the WebSocket, HTTP and socket servers. It then
 * adds recurring schedulers for order, kitchen and cloud work, and on a master node starts cloud
 * sync, metrics and discovery. Scheduler and thread handles are kept in MainWindow static fields
 * or in this class's static fields, and each Init method checks them for null so that it creates
 * at most one of each. Clearscheduler disposes or stops most of them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Common;
using ralnoTia.GlobalCache;
using ralnoTia.ThirdPartyPayments;
using ralnoTia.Service;
using FreeScheduler;
using SimpleHttp;
using System.Linq;
using ralnoTia.Entity.Setting;
using uServe.Utils;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Configuration;
using ralnoTia.Sync.Models;
using ralnoTia.Sync.Services;

namespace ralnoTia
{

    /// <summary>
    /// Initialize all required services
    /// </summary>
    public class ServiceSetup
    {
        /// <summary>
        /// Set to true once the core services through InitOnlineOrder have started; the backup and
        /// the master-only cloud, metrics and discovery setup run after it is set.
        /// </summary>
        public static bool
            initialed;
        /// <summary>
        /// Created on the first scheduler run and reused on every later run, so state held by these
        /// services lasts across runs; they are static and shared by every ServiceSetup instance.
        /// </summary>
        private static SyncuMentalveVex syncuMentalveVex;
        private static ItemScheduleService itemScheduleService;
        private static RemoveKdsOrderService removeKdsOrderService;
        private static SyncLocalOrdersService syncLocalOrdersService;

        // Static sync service registry and manager
        private static SyncServiceRegistry _syncRegistry;
        private static SyncSchedulerManager _syncManager;
        // Metrics collector instance
        private static MetricsCollector _metricsCollector;

        // Public accessor for metrics collector
        public static MetricsCollector MetricsCollector => _metricsCollector;

        // On-demand sync services
        private static OnDemandSyncService _onDemandSyncService;
        /// <summary>
        /// Null until InitializeSyncServicesStatic first creates the registry;
        /// PerformInitialConfigSync calls through it, so it depends on that method having run
        /// first.
        /// </summary>
        private static ConfigSyncService _configSyncService;
        /// <summary>
        /// Only used by the retry scheduler started in InitializeSyncServicesStatic, and only when
        /// cloud sync was enabled on the call that created the registry.
        /// </summary>
        private static FailedSyncRetryService _failedSyncRetryService;

        /// <summary>
        ///     If is master; true is master; false is slave; master is default;
        /// </summary>
        private bool IsMaster { get; set; } = bool.Parse(ConfigurationManager.AppSettings["master"]);

        /// <summary>
        ///     If enable online order syncronize; true is enable; false is disable;
        /// </summary>
        private bool
                 IsOnlineOrder
        { get; set; } = bool.Parse(ConfigurationManager.AppSettings["online_order"]);

        /// <summary>
        ///     If enable chowly syncronize; true is enable; false is disable;
        /// </summary>
        private bool
                 IsChowlyOrder
        { get; set; } = bool.Parse(ConfigurationManager.AppSettings["chowly_order"]);

        /// <summary>
        ///     If enable daldeTro syncronize; true is enable; false is disable;
        /// </summary>
        private bool
                 IsuMenuOrder
        { get; set; } = bool.Parse(ConfigurationManager.AppSettings["daldetro_order"]);

        /// <summary>
        ///     If enable local order cloud syncronize; true is enable; false is disable;
        /// </summary>
        private bool
                IsSyncLocalOrder
        { get; set; } = MySqlORM.DB.Select<SystemCloudSettings>().First()?.CloudSyncEnabled ?? false;

        /// <summary>
        /// The property initializers above run before this body, so the app settings are parsed and
        /// the cloud settings row is queried before the registration check; a missing or
        /// non-boolean setting makes bool.Parse throw, and the constructor fails.
        /// </summary>
        public ServiceSetup()
        {
            using (Profiler.Step("ServiceSetup"))
            {
                Logger.Info("Initializing services...");
                
                // Runs first so that no server or scheduler starts when the check fails; a failed
                // check ends the process.
                CheckRegist();

                // The entity types are processed before the cache is filled and before any route
                // or scheduler can query the database.
                InitEntity();

                InitTickets();

                using (Profiler.Step("InitCache"))
                {
                    InitCacheList.InitCache();
                }
                
                // The WebSocket and HTTP servers both build their address from client_address,
                // with "localhost" replaced by the local IP in the same way.
                InitWS();

                InitCallerID();

                // Returns at once; the HTTP listener runs on its own thread.
                InitRouter();

                InitServer();

                InitKdsServer();

                InitItemTimeSchedule();

                InitThirdPartyPayment();

                InitOnlineOrder();

                // Set before the backup so that code reading this flag does not wait for the
                // backup and the sync setup to finish.
                initialed = true;
                
                using (Profiler.Step("BackupDB"))
                {
                    BackupDB();
                }

                // Initialize DataSync services (only for master)
                if (IsMaster)
                {
                    // The cloud settings row is read again here and in InitMetricsCollection, so
                    // these steps see its current value, not the one captured in IsSyncLocalOrder.
                    InitSyncServices();
                    
                    // Initialize metrics collection service
                    InitMetricsCollection();
                    
                    // Initialize Bonjour discovery services
                    InitServerDiscovery();
                }

                Logger.Info("Initializing services is done.");
            }
        }

        /// <summary>
        /// Gets every entity type found under the ralnoTia.Entity namespace and builds a select for
        /// each one; the result is thrown away, so the loop is there only to make the ORM handle
        /// each type once at startup.
        /// </summary>
        public void InitEntity()
        {
            var list = EntityHelper.GetAllEntityTypes("ralnoTia.Entity");
            foreach (var type in list)
            {
                MySqlORM.DB.Select<object>().AsType(type);
            }
        }

        /// <summary>
        /// On a master only, runs the queue and ticket reset on a thread-pool task, so the
        /// constructor does not wait for it and an exception in it is not seen by the constructor.
        /// </summary>
        private void InitTickets()
        {
            if (IsMaster)
            {
                Task.Run(() =>
                {
                    string tableName = MySqlORM.DB.CodeFirst.GetTableByEntity(typeof(OrderQueuesLists)).DbName;
                    // Empties the order queue table on every master start; the table name comes
                    // from the ORM mapping, not from a literal.
                    MySqlORM.DB.Ado.ExecuteNonQuery(string.Format("TRUNCATE TABLE {0}", tableName), null);
                    var ticket = MySqlORM.DB.Select<SettingTickets>().ToOne();
                    // The reset is done only when the stored reset time is already in the past; a
                    // future reset time leaves the ticket counter as it is.
                    if (DateTime.Compare(DateTime.Now, ticket.ResetTime) > 0)
                    {
                        TimeSpan elapsed = DateTime.Now.Subtract(ticket.ResetTime);
                        // Moves the reset time forward by whole days past now and sets the counter
                        // one below InitNumber. Example: a reset time 2 days and 3 hours ago gives
                        // elapsed.Days = 2, so the new reset time is the old one plus 3 days,
                        // which is 21 hours from now.
                        MySqlORM.DB.Update<SettingTickets>(ticket.Id).Set(t => t.ResetTime == ticket.ResetTime.AddDays(elapsed.Days + 1)).Set(t => t.CurrentNumber == t.InitNumber - 1).ExecuteAffrows();
                    }
                });
            }
        } 

        /// <summary>
        /// Calls Check() once at startup and Check(false) every five minutes after that; either
        /// failing calls Environment.Exit(0), so the process ends with a success exit code.
        /// </summary>
        private void CheckRegist()
        {
            if (!uServeRegister.Validate.Check())
            {
                Environment.Exit(0);
                return;
            }
            else
            {
                System.Threading.Thread licenseCheckThread = new System.Threading.Thread(() =>
                {
                    while (true)
                    {
                        // Sleeps before each check, so the first recheck comes five minutes after
                        // startup.
                        System.Threading.Thread.Sleep(TimeSpan.FromMinutes(5));
                        if (!uServeRegister.Validate.Check(false))
                        {
                            Environment.Exit(0);
                        }
                    }
                })
                {
                    // A background thread, so this endless loop does not keep the process alive
                    // after the main threads exit.
                    IsBackground = true
                };
                licenseCheckThread.Start();
            }
        }

        /// <summary>
        /// On a master, starts one thread for the lifetime of the process, stored in
        /// MainWindow.kdsThread; a non-null field means it was already started, and a second call
        /// does nothing.
        /// </summary>
        public void InitKdsServer()
        {
            if (this.IsMaster)
            {
                if (MainWindow.kdsThread == null)
                {
                    try
                    {
                        // The catch below covers only creating and starting the thread; Run
                        // executes on the new thread, outside that try.
                        MainWindow.kdsThread = new System.Threading.Thread(() =>
                        {
                            while (true)
                            {
                                if (removeKdsOrderService == null)
                                    removeKdsOrderService = new RemoveKdsOrderService();
                                // Runs once at once, then every five hours; the service instance
                                // is created lazily and reused on each run.
                                removeKdsOrderService.Run();
                                System.Threading.Thread.Sleep(TimeSpan.FromHours(5));
                            }
                        });
                        MainWindow.kdsThread.IsBackground = true;
                        MainWindow.kdsThread.Start();
                    }
                    catch (Exception) { }
                }
            }
        }

        public void InitRouter()
        {
            // RouterService is async void, so this thread returns at its first await that does not
            // finish at once, and the listener then goes on outside this thread.
            System.Threading.ThreadStart childref = new System.Threading.ThreadStart(RouterService);
            System.Threading.Thread childThread = new System.Threading.Thread(childref);
            childThread.Start();
            childThread.IsBackground = true;
        }

        /// <summary>
        /// The broadcast address and port are read from the INI file on master and slave alike;
        /// int.Parse throws when the port entry is not a number, and that exception leaves the
        /// constructor.
        /// </summary>
        public void InitServer()
        {
            string ip = INIFileHelper.IniReadValue("SETTING", "ServerIp");
            UdpService.MULTICAST_IP = INIFileHelper.IniReadValue("BROADCAST", "Ip");
            UdpService.PORT = int.Parse(INIFileHelper.IniReadValue("BROADCAST", "Port"));
            if (IsMaster == true)
            {
                // Only a master creates the socket service, and only when none exists yet.
                if (MainWindow.socketService == null)
                    MainWindow.socketService = new SocketService();
                if (MainWindow.autoBatch == null)
                {
                    MainWindow.autoBatch = new AutoBatch();
                    MainWindow.autoBatch = null;
                }

            }
        }
        /// <summary>
        /// On a master, builds one FreeScheduler per enabled order source, each with a single task
        /// whose round count of -1 repeats without limit and whose last argument is the interval in
        /// seconds. UseTimeZone takes BaseUtcOffset, which leaves daylight saving out.
        /// </summary>
        public void InitOnlineOrder()
        {
            if (IsMaster == true)
            {
                // Uses the value captured when this instance was built, so turning cloud sync on
                // later does not start this scheduler until a new ServiceSetup is built.
                if (IsSyncLocalOrder)
                {
                    if (MainWindow.SyncLocalOrderscheduler == null)
                    {
                        MainWindow.SyncLocalOrderscheduler = new FreeSchedulerBuilder()
                     .OnExecuting(async task =>
                     {
                         if (syncLocalOrdersService == null) { syncLocalOrdersService = new SyncLocalOrdersService(); }
                         await syncLocalOrdersService.StartAutoSync();
                     })
                     .UseTimeZone(TimeZoneInfo.Local.BaseUtcOffset).Build();


                        // Runs the local order cloud sync every 5 seconds, reusing one lazily
                        // created service.
                        MainWindow.SyncLocalOrderscheduler.AddTask("SyncLocalOrder", "syncLocalOrder", -1, 5);
                    }
                }
                if (IsOnlineOrder)
                {
                    if (MainWindow.SyncOrderscheduler == null)
                    {
                        // Unlike the local sync, each run here creates a new SyncOrderService and
                        // disposes it when done, so no state carries between runs.
                        MainWindow.SyncOrderscheduler = new FreeSchedulerBuilder()
                     .OnExecuting(async task =>
                     {
                         // 为任务创建一个唯一的日志前缀
                         string schedulerId = Guid.NewGuid().ToString("N").Substring(0, 6);
                         SyncOrderService syncOrderService = null;

                         // The six hex characters come from the first part of a GUID in "N"
                         // format; they tag the start, error and end lines of one run so that runs
                         // can be told apart in the log.
                         Logger.Info($"[SCHED-{schedulerId}] 执行Online order任务");
                         try
                         {
                             syncOrderService = new SyncOrderService();
                             await syncOrderService.RunAsync();
                         }
                         catch (Exception ex)
                         {
                             Logger.Exception($"[SCHED-{schedulerId}] Online order发生错误: {ex.Message}" );
                         }
                         finally
                         {
                             // Disposal has its own try so that an error while disposing is logged
                             // and does not leave the callback.
                             try
                             {
                                 syncOrderService?.Dispose();
                             }
                             catch (Exception disposeEx)
                             {
                                 Logger.Exception($"[SCHED-{schedulerId}] 服务释放出错: {disposeEx.Message}");
                             }
                         }

                         Logger.Info($"[SCHED-{schedulerId}] Online order任务执行完成");
                     })
                     .UseTimeZone(TimeZoneInfo.Local.BaseUtcOffset).Build();


                        // Runs every 60 seconds.
                        MainWindow.SyncOrderscheduler.AddTask("SyncOrder", "syncOrder", -1, 60);
                    }
                }

                if (IsChowlyOrder)
                {

                    if (MainWindow.SyncChowlyOrderscheduler == null)
                    {
                        MainWindow.SyncChowlyOrderscheduler = new FreeSchedulerBuilder()
                     .OnExecuting(async task =>
                     {
                         SyncChowlyService syncChowlyService = null;

                         Logger.Info($"执行Chowly order任务");
                         try
                         {
                             // A new service is created on each run; the bare catch logs a fixed
                             // message without the exception details.
                             syncChowlyService = new SyncChowlyService();
                             await syncChowlyService.RunAsync();
                         }
                         catch
                         {
                             Logger.Exception($"Chowly order发生错误");
                         }
                         finally
                         {

                         }
                         Logger.Info($"Chowly order任务执行完成");
                     })
                     .UseTimeZone(TimeZoneInfo.Local.BaseUtcOffset).Build();


                        // Runs every 60 seconds, like the online order scheduler.
                        MainWindow.SyncChowlyOrderscheduler.AddTask("SyncChowlyOrder", "syncChowlyOrder", -1, 60);
                    }
                }

                if (IsuMenuOrder)
                {
                    if (MainWindow.SyncMenuOrderscheduler == null)
                    {
                        MainWindow.SyncMenuOrderscheduler = new FreeSchedulerBuilder()
                     .OnExecuting(async task =>
                     {
                         // Lazily created once and reused on every 60-second run.
                         if (syncuMentalveVex == null) { syncuMentalveVex = new SyncuMentalveVex(); }
                         await syncuMentalveVex.RunAsync();
                     })
                     .UseTimeZone(TimeZoneInfo.Local.BaseUtcOffset).Build();


                        MainWindow.SyncMenuOrderscheduler.AddTask("SyncMenuOrder", "syncMenuOrder", -1, 60);
                    }
                }
            }
        }

        public void InitWS()
        {
            try
            {
                string server = ConfigurationManager.AppSettings["client_address"];
                // Contains is case-sensitive, so only the lower-case "localhost" is replaced; a
                // missing client_address throws here and is handled by the catch.
                if (server.Contains("localhost"))
                {
                    string localIP = IpHelper.GetLocalIPAddress();
                    if (!string.IsNullOrEmpty(localIP))
                    {
                        server = server.Replace("localhost", localIP);
                    }
                }
                string port = ConfigurationManager.AppSettings["ws_port"];
                string address = string.Format("ws://{0}:{1}/", server, port);
                WSCache.WS = new WebSocketService.WSServer(address);
            }
            catch (Exception ex)
            {
                // Errors are logged and shown in a message box, and startup goes on without a
                // WebSocket server.
                Logger.Exception(ex);
                System.Windows.MessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// Starts one scheduler, stored in MainWindow.OrderschedulerToKitchen, that runs
        /// ItemScheduleService every 60 seconds; any error while building it is swallowed.
        /// </summary>
        public void InitItemTimeSchedule()
        {
            try
            {
                if (MainWindow.OrderschedulerToKitchen == null)
                {
                    MainWindow.OrderschedulerToKitchen = new FreeSchedulerBuilder()
                 .OnExecuting(async task =>
                 {
                     // Created on the first run and then reused by every later run.
                     if (itemScheduleService == null)
                         itemScheduleService = new ItemScheduleService();
                     await itemScheduleService.RunAsync();
                 })
                 .UseTimeZone(TimeZoneInfo.Local.BaseUtcOffset).Build();


                    MainWindow.OrderschedulerToKitchen.AddTask("OrderScheduleToKitchen", "sync", -1, 60);
                }
            }
            catch
            {

            }
        }
        public void InitThirdPartyPayment()
        {
            // Runs one query of third-party payment transactions on the constructor's thread;
            // there is no try here, so an exception stops the rest of the startup.
            ThirdPartyPay pay = new ThirdPartyPay("YuansferPay");
            pay.ThirdPartyPayTranQuery();
        }

        public void InitCallerID()
        {
            try
            {
                // Creates one CallerIDService per id in the caller ID list; an error on any id is
                // logged and ends the loop for the ids after it.
                var ids = new CallerID.CallerIDList().getCallList();
                foreach (string id in ids)
                {
                    var caller = new CallerIDService(id);

                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Run router service;
        /// </summary>
        public async void RouterService()
        {
            // Everything, including the awaited listener, is inside this try, so a failure
            // anywhere in the async void method is logged and shown instead of escaping.
            try
            {
                // The address is built the same way as in InitWS, but with client_port and the
                // http scheme.
                string server = ConfigurationManager.AppSettings["client_address"];
                if (server.Contains("localhost"))
                {
                    string localIP = IpHelper.GetLocalIPAddress();
                    if (!string.IsNullOrEmpty(localIP))
                    {
                        server = server.Replace("localhost", localIP);
                    }
                }
                string port = ConfigurationManager.AppSettings["client_port"];
                string address = string.Format("http://{0}:{1}/", server, port);
                // Scans every type in the executing assembly so that each route class under
                // ralnoTia.Routes.V1 is instantiated once before listening starts.
                Type[] types = Assembly.GetExecutingAssembly().GetTypes();
                foreach (Type t in types)
                {
                    // Types whose names contain "<>" are skipped, so nested types in the Routes
                    // namespace whose names carry that marker are not instantiated.
                    if (!t.Name.Contains("<>") && t != null)
                    {
                        if (t.Namespace != null)
                        {
                            if (t.Namespace.StartsWith("ralnoTia.Routes.V1"))
                            {
                                if (t.Name != "BaseRoute")
                                {
                                    // Route types under ralnoTia.Routes.V1 are created only
                                    // for the side effects of their constructors. BaseRoute is
                                    // excluded by name.
                                    var route = Activator.CreateInstance(type: t);
                                }
                            }
                        }
                    }
                }
                // 如果直接监听站点以外的接口需要使用+:8080来创建httplistner,才能获取到站点以外的请求参数包括ip内容
                // 执行命令；netsh http add urlacl url=http://+:8080/ user=Everyone; 添加http请求，链接需要根据"server"的域名来创建。好像只有使用localhost才能直接使用"http://+:8080/"监听请求
                
                // Check if admin port is registered
                string urlToCheck = "http://+:8888/";
                bool isRegistered = IsUrlAclRegistered(urlToCheck);
                
                if (isRegistered)
                {
                    address = urlToCheck;
                }

                // CancellationToken.None is never cancelled, so the listener runs for the life of
                // the process and every request goes to Route.OnHttpRequestAsync.
                await HttpServer.ListenAsync(address, System.Threading.CancellationToken.None, Route.OnHttpRequestAsync, 32);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs "netsh http show urlacl" and reports whether the given URL appears anywhere in its
        /// output, ignoring case; any failure to start or read the process gives false.
        /// </summary>
        public static bool IsUrlAclRegistered(string url)
        {
            try
            {
                // Output is redirected with shell execution off, as Process requires for reading
                // it, and no console window is shown.
                var psi = new ProcessStartInfo("netsh", "http show urlacl")
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(psi))
                {
                    // Reads all output before WaitForExit so that a full output buffer cannot
                    // block the child process while this thread waits for it to exit.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // Check if the URL appears in the urlacl list
                    return output.IndexOf(url, StringComparison.OrdinalIgnoreCase) >= 0;
                }
            }
            catch (Exception ex)
            {
                // This error goes to the console, not the logger, and the false result makes the
                // caller keep the configured address.
                Console.WriteLine("Check urlacl error: " + ex.Message);
                return false;
            }
        }

        public void BackupDB()
        {
            Logger.Info("Backing up database.");
            var backup = new AutoBackup();
        }

        /// <summary>
        /// Initialize data sync services
        /// </summary>
        private void InitSyncServices()
        {
            // With no cloud settings row, nothing is created, so _configSyncService and the
            // registry stay null.
            try
            {
                
                // Load cloud settings
                var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                if (cloudSettings == null)
                {
                    Logger.Info("Cloud settings not found. Sync services will not be initialized.");
                    return;
                }
                
                // Initialize sync services
                InitializeSyncServicesStatic(cloudSettings);
                
                // Perform initial configuration sync if cloud sync is enabled
                if (cloudSettings.CloudSyncEnabled)
                {
                    // The initial configuration upload runs in the background, and its results are
                    // discarded; only exceptions are logged.
                    Task.Run(async () =>
                    {
                        try
                        {
                            // Get config entity results from and to local DB, then to Cloud DB
                            var configResults = await PerformInitialConfigSync();
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Initialize sync services and register cloud models (static version)
        /// </summary>
        private static void InitializeSyncServicesStatic(SystemCloudSettings cloudSettings)
        {
            
            // Create sync service registry and manager
            if (_syncRegistry == null)
            {
                // Only the call that finds the registry null creates the manager, the on-demand,
                // config and retry services, and the retry scheduler, using the settings passed to
                // that call.
                _syncRegistry = new SyncServiceRegistry(cloudSettings);
                
                // Create and configure sync settings
                var syncSettings = new SyncSettings
                {
                    PollingInterval = 30, // 30 seconds polling interval
                    BatchSize = 50,
                    MaxRetries = 3,
                    RetentionDays = 30
                };
                
                // Polling every 30 seconds, in batches of 50, with up to 3 retries, and records
                // kept 30 days.
                _syncManager = new SyncSchedulerManager(_syncRegistry, syncSettings, cloudSettings);
                
                // Create on-demand sync service
                _onDemandSyncService = new OnDemandSyncService(_syncRegistry);
                // The config sync service goes through the on-demand service, which shares this
                // registry.
                _configSyncService = new ConfigSyncService(_onDemandSyncService, cloudSettings);
                
                // Create failed sync retry service with 48-hour retry window and batches of 10
                _failedSyncRetryService = new FailedSyncRetryService(
                    _syncRegistry,
                    maxAgeHours: 48,
                    batchSize: 10);
                
                // Start failed sync retry timer if cloud sync is enabled
                if (cloudSettings.CloudSyncEnabled)
                {
                    // Created only when cloud sync is enabled on the call that creates the
                    // registry; if it was off then, later calls will not start it.
                    var schedulerForRetry = new FreeSchedulerBuilder()
                        .OnExecuting(async task =>
                        {
                            try
                            {
                                await _failedSyncRetryService.ResurrectFailedSyncs();
                            }
                            catch (Exception ex)
                            {
                                Logger.Exception(ex);
                            }
                        })
                        .UseTimeZone(TimeZoneInfo.Local.BaseUtcOffset).Build();
                    // This runs every 4 * 60 * 60 = 14400 seconds, which is four hours. The scheduler is held only in
                    // this local variable and is not disposed by Clearscheduler.
                    schedulerForRetry.AddTask("FailedSyncRetry", "failedSyncRetry", -1, 4 * 60 * 60);
                }
            }
            else
            {
                // The registration and start calls below still run on this path, so a later call
                // with cloud sync enabled registers and starts the services again.
                Logger.Info("SyncRegistry already exists, skipping creation");
            }
            
            // Register sync services for each cloud model
            if (cloudSettings.CloudSyncEnabled)
            {
                // Register platform list sync service
                _syncRegistry.RegisterSync<PlatformLists, PlatformListsCloudModel, PlatformListsCloudClient, PlatformListsSyncService>();
                // Each configuration table uses the shared SystemEntityCloudModel with a client
                // made for that entity type; the order, payment, void, clock-in and batch tables
                // each have their own model and client.
                _syncRegistry.RegisterSync<SystemOrderType, SystemEntityCloudModel, SystemEntityCloudClient<SystemOrderType>, SystemOrderTypeSyncService>();
                _syncRegistry.RegisterSync<SystemPermissions, SystemEntityCloudModel, SystemEntityCloudClient<SystemPermissions>, SystemPermissionsSyncService>();
                _syncRegistry.RegisterSync<SystemButtonCustomOperationLists, SystemEntityCloudModel, SystemEntityCloudClient<SystemButtonCustomOperationLists>, SystemButtonCustomOperationSyncService>();
                _syncRegistry.RegisterSync<SystemDashboardLists, SystemEntityCloudModel, SystemEntityCloudClient<SystemDashboardLists>, SystemDashboardListsSyncService>();
                _syncRegistry.RegisterSync<SystemOrderTypeToMenuCategory, SystemEntityCloudModel, SystemEntityCloudClient<SystemOrderTypeToMenuCategory>, SystemOrderTypeToMenuCategorySyncService>();
                _syncRegistry.RegisterSync<SystemThirdPartyPayments, SystemEntityCloudModel, SystemEntityCloudClient<SystemThirdPartyPayments>, SystemThirdPartyPaymentsSyncService>();
                _syncRegistry.RegisterSync<SystemVoidNotes, SystemEntityCloudModel, SystemEntityCloudClient<SystemVoidNotes>, SystemVoidNotesSyncService>();

                // Register order list sync service
                _syncRegistry.RegisterSync<OrderLists, OrderCloudModel, OrderCloudClient, OrderSyncService>();
                _syncRegistry.RegisterSync<OrderPayments, OrderPaymentCloudModel, OrderPaymentCloudClient, OrderPaymentSyncService>();
                _syncRegistry.RegisterSync<OrderVoidLists, OrderVoidCloudModel, OrderVoidCloudClient, OrderVoidListsSyncService>();

                _syncRegistry.RegisterSync<ClockInOutList, ClockInOutCloudModel, ClockInOutCloudClient, ClockInOutSyncService>();
                _syncRegistry.RegisterSync<BatchHistories, BatchHistoryCloudModel, BatchHistoryCloudClient, BatchHistorySyncService>();
                
                
                // Start sync processes for each registered service
                _syncManager.StartSync<PlatformLists, PlatformListsCloudModel>("PlatformLists", intervalSeconds: -1);
                // One StartSync call for each of the thirteen registered pairs, each under a fixed
                // name, with the same intervalSeconds of -1.
                _syncManager.StartSync<SystemOrderType, SystemEntityCloudModel>("SystemOrderType", intervalSeconds: -1);
                _syncManager.StartSync<SystemPermissions, SystemEntityCloudModel>("SystemPermissions", intervalSeconds: -1);
                _syncManager.StartSync<SystemButtonCustomOperationLists, SystemEntityCloudModel>("SystemButtonCustomOperation", intervalSeconds: -1);
                _syncManager.StartSync<SystemDashboardLists, SystemEntityCloudModel>("SystemDashboardLists", intervalSeconds: -1);
                _syncManager.StartSync<SystemOrderTypeToMenuCategory, SystemEntityCloudModel>("SystemOrderTypeToMenuCategory", intervalSeconds: -1);
                _syncManager.StartSync<SystemThirdPartyPayments, SystemEntityCloudModel>("SystemThirdPartyPayments", intervalSeconds: -1);
                _syncManager.StartSync<SystemVoidNotes, SystemEntityCloudModel>("SystemVoidNotes", intervalSeconds: -1);
                _syncManager.StartSync<OrderLists, OrderCloudModel>("Orders", intervalSeconds: -1);
                _syncManager.StartSync<OrderPayments, OrderPaymentCloudModel>("OrderPayments", intervalSeconds: -1);
                _syncManager.StartSync<OrderVoidLists, OrderVoidCloudModel>("OrderVoids", intervalSeconds: -1);
                _syncManager.StartSync<ClockInOutList, ClockInOutCloudModel>("ClockInOut", intervalSeconds: -1);
                _syncManager.StartSync<BatchHistories, BatchHistoryCloudModel>("BatchHistory", intervalSeconds: -1);
            }
            else
            {
                Logger.Info("Cloud sync is disabled, skipping service registration");
            }
        }

        /// <summary>
        /// Manual trigger to initialize sync services (can be called from anywhere)
        /// </summary>
        public static void TriggerSyncServicesInit()
        {
            
            // Static and callable without a ServiceSetup instance, so it does not check the master
            // setting; with no settings row it does nothing.
            try
            {
                var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                if (cloudSettings != null)
                {
                    
                    // Manually trigger sync services initialization
                    InitializeSyncServicesStatic(cloudSettings);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Disposes the five order and kitchen schedulers held on MainWindow, stops every sync
        /// process and stops both discovery services; any exception is logged, and the steps after
        /// it are skipped.
        /// </summary>
        public static void Clearscheduler()
        {
            try
            {
                MainWindow.SyncOrderscheduler?.Dispose();
                MainWindow.SyncChowlyOrderscheduler?.Dispose();
                MainWindow.SyncMenuOrderscheduler?.Dispose();
                MainWindow.OrderschedulerToKitchen?.Dispose();
                MainWindow.SyncLocalOrderscheduler?.Dispose();
               
                // Stop all sync processes
                _syncManager?.StopAll();
                
                // Stop Bonjour discovery services
                Service.ServerDiscoveryService.Instance?.Stop();
                Service.BonjourDiscoveryService.Instance?.Stop();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Initialize metrics collection service
        /// </summary>
        private void InitMetricsCollection()
        {
            // Starts metrics only when cloud sync is enabled and no collector exists yet; this
            // instance method is the only place that checks both conditions.
            try
            {
                Logger.Info("Initializing metrics collection service...");
                
                // Check if cloud sync is enabled
                var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                // A missing settings row is treated the same as cloud sync being off.
                if (cloudSettings == null || !cloudSettings.CloudSyncEnabled)
                {
                    Logger.Info("Cloud sync is not enabled. Metrics collection will not be initialized.");
                    return;
                }
                
                // Check if already initialized
                if (_metricsCollector != null)
                {
                    Logger.Info("Metrics collector is already running");
                    return;
                }
                
                // Initialize static metrics collection
                InitializeMetricsCollectionStatic();
                
                Logger.Info("Metrics collection service initialized successfully");
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                Logger.Info("Failed to initialize metrics collection service");
            }
        }

        /// <summary>
        /// Initialize metrics collector static (can be called from anywhere)
        /// </summary>
        public static void InitializeMetricsCollectionStatic()
        {
            // Has no guard of its own: each call replaces _metricsCollector, reports another start
            // and starts another health-check thread.
            try
            {
                Logger.Info("[METRICS] Initializing metrics collector static");
                
                // Create metrics collector instance
                _metricsCollector = new MetricsCollector();
                
                // Report application start
                _metricsCollector.ReportApplicationStart();
                
                // Start periodic health check (every 5 minutes)
                System.Threading.ThreadStart childref = new System.Threading.ThreadStart(() =>
                {
                    // Each pass sleeps five minutes first, then checks system and database status;
                    // an exception is logged and the loop goes on with the next pass.
                    while (true)
                    {
                        try
                        {
                            System.Threading.Thread.Sleep(TimeSpan.FromMinutes(5));
                            
                            // Check if collector still exists
                            if (_metricsCollector != null)
                            {
                                _metricsCollector.CheckSystemStatus();
                                _metricsCollector.CheckDatabaseStatus();
                                Logger.Info("[METRICS] Health check completed");
                            }
                            else
                            {
                                Logger.Info("[METRICS] Metrics collector is null, reinitializing...");
                                // If the field has become null, the collector is rebuilt and
                                // reports a new application start instead of running a health
                                // check.
                                _metricsCollector = new MetricsCollector();
                                _metricsCollector.ReportApplicationStart();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(ex);
                        }
                    }
                });
                
                System.Threading.Thread healthCheckThread = new System.Threading.Thread(childref);
                healthCheckThread.IsBackground = true;
                healthCheckThread.Start();
                
                Logger.Info("[METRICS] Metrics collector initialized and health check thread started");
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                Logger.Error("Failed to initialize metrics collection static");
            }
        }

        /// <summary>
        /// Perform initial config sync from local DB to cloud
        /// </summary>
        /// <returns>List of sync results</returns>
        public static async Task<List<Sync.Services.BatchSyncResult>> PerformInitialConfigSync()
        {
            // Returns an empty list when settings are missing or cloud sync is off; an exception
            // in any step also returns an empty list, so results already gathered are dropped.
            try
            {
                var results = new List<Sync.Services.BatchSyncResult>();
                
                // Get cloud settings
                var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                if (cloudSettings == null)
                {
                    Logger.Info("Cloud settings not found. Skipping initial sync.");
                    return results;
                }
                
                if (!cloudSettings.CloudSyncEnabled)
                {
                    return results;
                }
                
                // Initialize services if not already initialized
                if (_syncRegistry == null)
                {
                    InitializeSyncServicesStatic(cloudSettings);
                }
                else
                {
                    Logger.Info("Sync registry already initialized.");
                }
                
                // Sync SystemOrderType
                var orderTypeResult = await _configSyncService.SyncConfigEntityType<SystemOrderType, SystemEntityCloudModel>();
                // The eight configuration types are synced one after another, each awaited before
                // the next starts, and their results are kept in this order.
                results.Add(orderTypeResult);
                
                // Sync SystemPermissions
                var permissionsResult = await _configSyncService.SyncConfigEntityType<SystemPermissions, SystemEntityCloudModel>();
                results.Add(permissionsResult);

                // Sync SystemButtonCustomAction
                var buttonCustomActionResult = await _configSyncService.SyncConfigEntityType<SystemButtonCustomOperationLists, SystemEntityCloudModel>();
                results.Add(buttonCustomActionResult);

                // Sync PlatformLists
                var platformResult = await _configSyncService.SyncConfigEntityType<PlatformLists, PlatformListsCloudModel>();
                results.Add(platformResult);

                // Sync SystemDashboardLists
                var dashboardResult = await _configSyncService.SyncConfigEntityType<SystemDashboardLists, SystemEntityCloudModel>();
                results.Add(dashboardResult);

                // Sync SystemOrderTypeToMenuCategory
                var orderTypeToMenuCategoryResult = await _configSyncService.SyncConfigEntityType<SystemOrderTypeToMenuCategory, SystemEntityCloudModel>();
                results.Add(orderTypeToMenuCategoryResult);

                // Sync SystemThirdPartyPayments
                var thirdPartyPaymentsResult = await _configSyncService.SyncConfigEntityType<SystemThirdPartyPayments, SystemEntityCloudModel>();
                results.Add(thirdPartyPaymentsResult);

                // Sync SystemVoidNotes
                var voidNotesResult = await _configSyncService.SyncConfigEntityType<SystemVoidNotes, SystemEntityCloudModel>();
                results.Add(voidNotesResult);
               
                // Order, payment, void, clock-in and batch tables are not part of this initial
                // pass; they are only started by StartSync.
                return results;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                return new List<Sync.Services.BatchSyncResult>();
            }
        }

        /// <summary>
        /// Initialize Bonjour discovery services
        /// </summary>
        private void InitServerDiscovery()
        {
            // The UDP server discovery service and the mDNS one are both started on thread-pool
            // tasks, so startup does not wait for them.
            try
            {
                // Server discovery service (broadcasting - server2.0 format, UDP-based)
                if (IsMaster)
                {
                    // Initialize runs before Task.Run so that Instance is set when the task uses
                    // it.
                    ServerDiscoveryService.Initialize();
                    Task.Run(async () =>
                    {
                        await ServerDiscoveryService.Instance.StartAsync();
                    });
                    Logger.Info("Server discovery service initialized");

                    // Mac Bonjour discovery via .NET Zeroconf (mDNS-based)
                    BonjourDiscoveryService.Initialize();
                    // Start is not awaited, and an exception thrown inside either task is not seen
                    // by this catch.
                    Task.Run(async () =>
                    {
                        BonjourDiscoveryService.Instance.Start();
                    });
                    Logger.Info("Bonjour discovery service initialized");
                }
            }
            catch ( Exception ex)
            {
                Logger.Exception(ex);
            }
        }
    }
}
