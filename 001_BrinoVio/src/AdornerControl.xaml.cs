/*
 * Code-behind for a XAML control that only loads its markup, adding no behavior.
 */
namespace BrinoVio
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Effects;

    public partial class AdornerControl
    {
        public AdornerControl()
        {
            InitializeComponent();
        }
    }
}
