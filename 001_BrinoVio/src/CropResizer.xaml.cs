using System.Windows;
using System.Windows.Controls;

namespace BrinoVio
{
    /// <summary>
    /// Interaction logic for CropResizer.xaml
    /// </summary>
    public partial class CropResizer : UserControl
    {
        public CropResizer()
        {
            // Loads CropResizer.xaml; named child elements stay null until this runs.
            InitializeComponent();
        }
    }
}
