/*
 * A modal message window that records which button closed it in Result, shown through the static
 * Display method.
 */
using System.Windows;
using MahApps.Metro.Controls;

namespace BrinoVio
{
    /// <summary>
    /// Interaction logic for ErrorMessage.xaml
    /// </summary>
    public partial class ErrorMessage : MetroWindow
    {
        /// <summary>
        /// Holds the most recently displayed instance; Display replaces it on each call.
        /// </summary>
        private static ErrorMessage _myMessageBox;
        /// <summary>
        /// Defaults to Cancel, so closing the window without either button leaves Cancel.
        /// </summary>
        public MessageBoxResult Result = MessageBoxResult.Cancel;
        public ErrorMessage()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }

        private void NoClick(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            Close();
        }

        public static void Display(string text)
        {
            _myMessageBox = new ErrorMessage
            {MessageBlock = {Text = text}};

            // ShowDialog blocks the caller until the window closes.
            _myMessageBox.ShowDialog();
        }
    }
}
