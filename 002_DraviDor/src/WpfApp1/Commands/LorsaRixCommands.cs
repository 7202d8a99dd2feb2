/*
 * Defines four application commands, Exit, About, Register and Help, each as a pair of
 * routed-command handlers. CommandsBinder owns one RoutedCommand per action and adds a
 * CommandBinding to a given window, so invoking the command inside that window reaches the
 * matching Executed handler. Every CanExecute handler reports true, so this code never disables a
 * command. About and Register go through LicenseManager, Help launches a help file, and Exit shuts
 * the application down.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using LorsaRix.Common;
using LorsaRix_Common_WPF;

namespace WpfApp1.Commands
{
    static class AboutCommand
    {
        /// <summary>
        /// Shows only major and minor, so version 3.1 build 7 reads "DraviDor 3.1"; the licence
        /// text comes from a fresh licence check each time the dialog opens.
        /// </summary>
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            AboutSettings settings = new AboutSettings()
            {
                CompanyName = "LorsaRix",
                ProgramName = "DraviDor",
                Version = "DraviDor " + version.Major.ToString() + "." + version.Minor.ToString(),
                SalesEmail = "info@vendor.example",
                SalesPhone = "",
                SupportEmail = "support@vendor.example",
                WebSite = "http://vendor.example",
                LicenseStatus = LicenseManager.GetLicenseInfo()
            };

            var aboutDlg = new AboutWindow(settings);
            // For a command binding the sender is the element that owns it, the window when bound
            // through CommandsBinder; a sender that is not a Window leaves the dialog without an
            // owner.
            aboutDlg.Owner = sender as Window;
            aboutDlg.ShowDialog();
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }

    static class ExitCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Asks the current WPF application to shut down, which ends its dispatcher loop.
            Application.Current.Shutdown();
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }

    static class RegisterCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LicenseManager.Register(sender as Window);
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }

    static class HelpCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string helpFile = System.IO.Path.Combine(FileUtil.GetCurrentDirectory(),
                "LorsaRix-Help.chm");
            // Any failure to start the help viewer, such as a missing file, is swallowed, so the
            // command then does nothing visible.
            try
            {
                // open help file
                ProcessUtil.Shell(helpFile, string.Empty,
                    System.Diagnostics.ProcessWindowStyle.Maximized, false);
            }
            catch
            {
                // ignore...
            }
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }

    /// <summary>
    /// Keeps a single RoutedCommand per action for the whole process, so menus and windows that use
    /// these properties share the same command objects.
    /// </summary>
    static class CommandsBinder
    {
        #region data

        private static readonly RoutedCommand _exitCommand = new RoutedCommand("Exit", typeof(CommandsBinder));
        private static readonly RoutedCommand _aboutCommand = new RoutedCommand("About", typeof(CommandsBinder));
        private static readonly RoutedCommand _registerCommand = new RoutedCommand("Register", typeof(CommandsBinder));
        private static readonly RoutedCommand _helpCommand = new RoutedCommand("Help", typeof(CommandsBinder));

        #endregion

        #region properties

        public static RoutedCommand Exit
        {
            get
            {
                return _exitCommand;
            }
        }

        public static RoutedCommand About
        {
            get
            {
                return _aboutCommand;
            }
        }

        public static RoutedCommand Register
        {
            get
            {
                return _registerCommand;
            }
        }

        public static RoutedCommand Help
        {
            get
            {
                return _helpCommand;
            }
        }

        #endregion

        #region helpers

        public static void BindExitCommand(Window window)
        {
            BindCommand(window, _exitCommand, ExitCommand.Executed, ExitCommand.CanExecute);
        }

        public static void BindAboutCommand(Window window)
        {
            BindCommand(window, _aboutCommand, AboutCommand.Executed, AboutCommand.CanExecute);
        }

        public static void BindRegisterCommand(Window window)
        {
            BindCommand(window, _registerCommand, RegisterCommand.Executed, RegisterCommand.CanExecute);
        }

        public static void BindHelpCommand(Window window)
        {
            BindCommand(window, _helpCommand, HelpCommand.Executed, HelpCommand.CanExecute);
        }

        /// <summary>
        /// Each call adds a new binding, so binding the same command twice on one window puts two
        /// bindings for it in the collection.
        /// </summary>
        private static void BindCommand(Window window, ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        {
            window.CommandBindings.Add(new CommandBinding(command, executed, canExecute));
        }

        #endregion
    }
}
