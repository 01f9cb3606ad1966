/*
 * Dialog that lists radio buttons supplied by the caller and returns the Tag and label of the
 * checked one. SetControlledObject must be called before OK is clicked, since OkClick reads that
 * list; selecting a row checks its button, OK takes the first checked one, and Cancel clears the
 * result.
 */
namespace BrinoVio
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.Generic;
    using MahApps.Metro.Controls;

    public partial class AddTabMenu
    {
        /// <summary>
        /// Null after Cancel; OK sets it only when some button is checked.
        /// </summary>
        public object ReturnedSource;
        public string tabName;
        List<RadioButton> SourceList;

        public AddTabMenu()
        {
            this.InitializeComponent();
        }

        public void SetControlledObject(List<System.Windows.Controls.RadioButton> list)
        {
            SourceList = list;
            this.TabListView.ItemsSource = SourceList;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Only the first checked button is used; if none is checked, ReturnedSource and
            // tabName keep their previous values.
            foreach (var radioButton in SourceList.Where(radioButton => radioButton.IsChecked == true))
            {
                ReturnedSource = radioButton.Tag;
                tabName = radioButton.Content.ToString();
                break;
            }

            Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            ReturnedSource = null;
            Close();
        }

        /// <summary>
        /// Selecting a row checks its button, so a row can be picked without clicking the radio
        /// itself.
        /// </summary>
        private void TabListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.TabListView.SelectedItem == null)
            {
                return;
            }

            ((RadioButton)this.TabListView.SelectedItem).IsChecked = true;
        }
    }
}
