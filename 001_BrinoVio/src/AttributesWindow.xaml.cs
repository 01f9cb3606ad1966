using System.Windows;
using MPLATFORMLib;

namespace BrinoVio
{
    /// <summary>
    /// Editor of an SDK object's attributes (a writer format or codec): one row per attribute, a list for
    /// options and booleans, a text box otherwise; each change is written to the attributes at once.
    /// </summary>
    public partial class AttributesWindow
    {
        /// <summary>
        /// The attributes being edited; the rows (MainViewModel's items) read and write them.
        /// </summary>
        public static IMAttributes MyAttributes;

        public AttributesWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// MyAttributes is static, so a second editor repoints the first. It must be set before
        /// MainViewModel is built, because the rows read it.
        /// </summary>
        public void SetControlledObject(IMAttributes attributes, string name)
        {
            MyAttributes = attributes;
            ObjectName.Text = name;
            DataContext = new MainViewModel();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
