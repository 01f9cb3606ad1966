using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace BrinoVio
{
    /// <summary>
    /// Interaction logic for ToolTipControl.xaml
    /// </summary>
    public partial class ToolTipControl : UserControl
    {
        public ToolTipControl()
        {
            // Must run first, because SetSource uses the named elements created here.
            InitializeComponent();
        }

        /// <summary>
        /// Set info to tooltip fields
        /// </summary>
        /// <param name="frame">image</param>
        /// <param name="info">info text</param>
        public void SetSource(BitmapSource frame, string info)
        {
            ToolTipImage.Source = frame;
            // A null info string leaves the label empty rather than throwing.
            ToolTipText.Content = info;
        }
    }
}
