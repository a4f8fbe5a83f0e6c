/*
 * Handles startup and uncaught UI-thread exceptions, showing each exception's text and letting the
 * user choose whether to shut down.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MicVS
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
  
        }
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (MessageBox.Show(e.Exception.ToString() + "\n\nClose this program?", "Error caught", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                Application.Current.Shutdown();
            // Marking it handled lets the app keep running when the user answers No.
            e.Handled = true;
        }
    }
}
