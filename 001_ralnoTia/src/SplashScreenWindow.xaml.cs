/*
 * Splash window that checks database connectivity when it loads and ends the process if a query
 * fails. It then waits on a thread-pool task, polling ServiceSetup.initialed once a second, and
 * closes itself through its own dispatcher when setup is done.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using ralnoTia.Entity.Common;
using static ralnoTia.Common.MySqlORM;

namespace ralnoTia
{
    public partial class SplashScreenWindow : Window
    {
        /// <summary>
        /// Assigned by App on the splash thread; the polling task reads it to find the window to
        /// close.
        /// </summary>
        public static SplashScreenWindow window;
        public SplashScreenWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A query on Languages serves as a connectivity probe; any exception shows a
                // message and exits with code 0.
                DB.Select<Languages>().ToList();
            }
            catch
            {
                MessageBox.Show("Server Connect Error!");
                System.Environment.Exit(0);
            }
            Task.Run(() =>
            {
                while (!ServiceSetup.initialed)
                {
                    Thread.Sleep(1000);
                }
                if (window != null)
                {
                    // The window belongs to the splash STA thread, so it must be closed through
                    // that thread's dispatcher rather than from the polling task.
                    window.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        window.Close();
                    }));

                }
            });

        }
    }
}
