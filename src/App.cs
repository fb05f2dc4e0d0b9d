/*
 * Starts the application, awaits one run of the controller's Start, then shuts the application
 * down.
 */
using System;
using System.Windows;

namespace CameraSurveyProgram
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var csp = new CSPController();
            await csp.Start();
            Shutdown();
        }
    }
}
