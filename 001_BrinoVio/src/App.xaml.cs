using System.Windows;

namespace BrinoVio
{
    /// <summary>
    /// Program start: shows the splash screen, then creates and shows the main window.
    /// </summary>
    public partial class App : Application
    {
        public static SplashWindow splashScreen;

        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            splashScreen = new SplashWindow();
            splashScreen.Show();

            var window = new MainWindow();
            MainWindow = window;
            window.Show();
        }
    }
}
