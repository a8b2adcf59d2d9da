/*
 * Starts the application by building the main window and passing it a playlist path when one is
 * given on the command line. Any exception that reaches the dispatcher is appended to error.log
 * beside the executable and marked handled, so the application keeps running.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;

namespace DorleZo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
          // The handler is attached before the window is built, so exceptions from the window's
          // later dispatcher work are logged. Exceptions thrown while building or showing it are
          // caught below and shown in a message box instead.
          this.Dispatcher.UnhandledException +=
          new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);

            try
            {
                MainWindow mainWindow = new MainWindow();
                 
                // Only the first argument is read, and StartUpPath gets the executable's folder
                // with a trailing backslash only in this branch.
                if (e.Args.Length != 0)
                {
                    mainWindow.WindowState = WindowState.Normal;
                    mainWindow.PlayListFile = e.Args[0].ToString();
                    mainWindow.StartUpPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\";
                
                }
                mainWindow.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string path = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\error.log";
            File.AppendAllText(path, e.Exception.Message + Environment.NewLine, System.Text.Encoding.UTF8);
            System.Threading.Thread.Sleep(10);
            e.Handled = true;
        }

    }
}
