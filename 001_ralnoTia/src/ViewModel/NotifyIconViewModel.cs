/*
 * Tray menu commands built from delegates. DelegateCommand runs CommandAction and reports it can
 * run when it has no predicate or the predicate returns true. Its CanExecuteChanged forwards to
 * CommandManager.RequerySuggested, so WPF re-queries availability after input.
 * NotifyIconViewModel's getters build a new command on each read. Hiding calls MainWindow.Close,
 * which the window's Closing handler turns into a hide, and exiting calls Application.Shutdown,
 * which leads to App.OnExit.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ralnoTia.ViewModel
{
    public class DelegateCommand : ICommand
    {
        public Action CommandAction { get; set; }
        public Func<bool> CanExecuteFunc { get; set; }

        public void Execute(object parameter)
        {
            CommandAction();
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate set, the command can always execute.
            return CanExecuteFunc == null || CanExecuteFunc();
        }
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;

        }
    }

    public class NotifyIconViewModel
    {
        public ICommand ShowWindowCommand
        {
            get
            {
                // Enabled only while the main window is hidden.
                return new DelegateCommand
                {
                    CanExecuteFunc = () => Application.Current.MainWindow.Visibility == Visibility.Hidden,
                    CommandAction = () =>
                    {
                    }
                };
            }
        }

        public ICommand HideWindowCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => { Application.Current.MainWindow.Close(); },
                    CanExecuteFunc = () => Application.Current.MainWindow != null
                };
            }
        }
        public ICommand ExitApplicationCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => { Application.Current.Shutdown(); }
                };
            }
        }
    }
}
