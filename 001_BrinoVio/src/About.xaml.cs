/*
 * Shows the About window over the given owner, with localized title and button text, and puts the
 * running assembly's version into the description.
 */
using System.Reflection;
using System.Windows;
using MahApps.Metro.Controls;

namespace BrinoVio
{
    /// <summary>
    /// About window: product name, copyright and version.
    /// </summary>
    public partial class About : MetroWindow
    {
        public About(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            Title = Properties.Resources.AboutBrinoVioTitle;
            OkButton.Content = Properties.Resources.OK;
            // The description resource is a format string, and its {0} receives the executing
            // assembly's version.
            DescriptionText.Text = string.Format(Properties.Resources.AlnodexDescription,
                Assembly.GetExecutingAssembly().GetName().Version);
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
