using System.Text.RegularExpressions;
using System.Windows;
using MahApps.Metro.Controls;

namespace BrinoVio
{
    /// <summary>
    /// Asks for a stream URL to add to a playlist; ShowDialog gives true and URL holds it on OK.
    /// </summary>
    public partial class AddURLForm : MetroWindow
    {
        public string URL;

        public AddURLForm()
        {
            InitializeComponent();
            Title = Properties.Resources.AddURL;
            UrlLabel.Text = Properties.Resources.URL;
            OkButton.Content = Properties.Resources.OK;
            CancelButton.Content = Properties.Resources.Cancel;
        }

        /// <summary>
        /// The URL box gets focus on load so the user can type at once.
        /// </summary>
        private void AddURLForm_OnLoaded(object sender, RoutedEventArgs e)
        {
            UrlBox.Focus();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            string url = UrlBox.Text.Trim();
            // scheme://address, e.g. http://, rtmp://, udp://
            if (!Regex.IsMatch(url, @"^[A-Za-z][A-Za-z0-9+.\-]*://\S+$"))
            {
                CustomMessage.Display(Properties.Resources.IncorrectURL, this);
                return;
            }

            URL = url;
            // Setting DialogResult also closes the dialog.
            DialogResult = true;
        }
    }
}
