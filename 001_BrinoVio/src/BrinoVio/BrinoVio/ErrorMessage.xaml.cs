using System.Windows;
using MahApps.Metro.Controls;

namespace BrinoVio
{
    /// <summary>
    /// Interaction logic for ErrorMessage.xaml
    /// </summary>
    public partial class ErrorMessage : MetroWindow
    {
        private static ErrorMessage _myMessageBox;
        public ErrorMessage()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public static void Display(string text)
        {
            _myMessageBox = new ErrorMessage
            {MessageBlock = {Text = text}};

            _myMessageBox.ShowDialog();
        }
    }
}
