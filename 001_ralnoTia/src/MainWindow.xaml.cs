/*
 * Main window whose static fields hold the application's schedulers, batch worker, socket service
 * and kitchen-display thread as shared state. Closing it stops the schedulers through
 * ServiceSetup.Clearscheduler, then hides the window and cancels the close, so the window object
 * remains.
 */
using CallerID;
using FreeScheduler;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ralnoTia.Common;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Common;
using ralnoTia.GlobalCache;
using ralnoTia.Service;

namespace ralnoTia
{
    public partial class MainWindow : Window
    {
        public static Scheduler SyncOrderscheduler;

        public static Scheduler SyncChowlyOrderscheduler;

        public static Scheduler SyncMenuOrderscheduler;

        public static Scheduler SyncLocalOrderscheduler;

        public static AutoBatch autoBatch;

        public static SocketService socketService;

        public static Thread kdsThread;

        public static Scheduler OrderschedulerToKitchen;
        public MainWindow()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Cancelling the close keeps the window object alive, so tray commands that close the
        /// window only hide it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ServiceSetup.Clearscheduler();
            this.Visibility = Visibility.Hidden;
            e.Cancel = true;
        }
    }
}
