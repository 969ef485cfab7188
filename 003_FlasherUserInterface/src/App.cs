/*
 * Starts the application as a single instance. A named mutex is taken at startup, and if another
 * process already created it, a warning is shown and the app shuts down. After the string resource
 * dictionary is merged, command-line arguments send the work to Program.CmdFlasher and then shut
 * down. With no arguments, a splash screen is shown, the console window is hidden and the main
 * flasher window opens modally. Any startup exception is shown in a message box before shutdown,
 * and exiting kills the process after the base exit handling.
 */
using FlasherCommunicator.FlasherDefinitions;
using FlasherCommunicator.HexFileInfo;
using FlasherCommunicator.HexFileValidation;
using FlasherCommunicator.WorkFlow;
using Flasher_UserInterface.ConsoleApp;
using Flasher_UserInterface.Views;
using Flasher_UserInterface.WorkFlowEngine;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Flasher_UserInterface
{
    /// <summary>
    /// Interaction logic for App
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the mutex created at startup stays referenced, and owned, for
        /// the life of the process.
        /// </summary>
        private static volatile Mutex _mutex = null;
        
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                bool appMultipleRun;
                // The out flag is true only when this call created the named mutex, so false means
                // another process holds that name.
                _mutex = new Mutex(true, "Flasher", out appMultipleRun);
                if (!appMultipleRun)
                {
                    MessageBox.Show("Another instance is already running!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    App.Current.Shutdown();
                    return;
                }
                SetLanguageDictionary();

                if (e.Args.Length > 0)
                {
                    Program program = new Program();
                    program.CmdFlasher(e.Args);
                    Shutdown();
                }
                
                // Shutdown does not leave this method, so this separate check is what stops the
                // GUI path from running after a command-line run.
                if (e.Args.Length == 0)
                {
                    SplashScreen();

                    App.Win32.HideConsoleWindow();
                    FlasherMainView flasherMainView = new FlasherMainView();
                    // ShowDialog blocks startup until the main window is closed.
                    flasherMainView.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Killing the current process ends it even when other threads are still running after
            // the window closes.
            Process.GetCurrentProcess().Kill();
        }

        internal sealed class Win32
        {
            [DllImport("user32.dll")]
            private static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);

            public static void HideConsoleWindow()
            {
                IntPtr hWnd = Process.GetCurrentProcess().MainWindowHandle;

                if (hWnd != IntPtr.Zero)
                {
                    // hide the console window
                    ShowWindow(hWnd, 0);
                }
            }
        }

        private void SetLanguageDictionary()
        {
            try
            {
                ResourceDictionary dict = new ResourceDictionary();
                // Both the en-US case and the default load the same relative resource file.
                switch (Thread.CurrentThread.CurrentCulture.ToString())
                {
                    case "en-US":
                        dict.Source = new Uri("..\\Resources\\StringResource.xaml", UriKind.Relative);
                        break;
                    default:
                        dict.Source = new Uri("..\\Resources\\StringResource.xaml", UriKind.Relative);
                        break;
                }
                // Merging makes keys such as splashscreen available, so this must run before
                // SplashScreen reads them.
                this.Resources.MergedDictionaries.Add(dict);
            }
            catch (Exception)
            {
                // The rethrow sends the failure to the catch in Application_Startup, which shows
                // it and shuts down.
                throw;
            }
        }

        private void SplashScreen()
        {
            try
            {
                string path = Application.Current.Resources["splashscreen"].ToString();
                SplashScreen splashScreen = new SplashScreen(path);
                // The splash closes automatically, and the sleep blocks the UI thread for 3
                // seconds. Any failure, such as a missing resource key, is ignored and startup
                // continues without a splash.
                splashScreen.Show(true);
                Thread.Sleep(3000);
            }
            catch (Exception)
            {

            }
        }
    }
}
