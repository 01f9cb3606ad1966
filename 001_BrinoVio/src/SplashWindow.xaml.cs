using System;
using System.Windows;
using System.Windows.Threading;

namespace BrinoVio
{
    /// <summary>
    /// Splash screen shown while the main window loads; shows the latest loading message.
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
            MessageText.Text = Properties.Resources.Loading;
        }

        public void AddMessage(string message)
        {
            MessageText.Text = message;
            // The main window loads on this thread: let the splash draw the new message.
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        public void LoadComplete()
        {
            Close();
        }
    }
}
