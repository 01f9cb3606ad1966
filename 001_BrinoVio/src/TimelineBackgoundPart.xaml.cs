using System.Windows.Controls;

namespace BrinoVio
{
    /// <summary>
    /// Interaction logic for TimelineBackgoundPart.xaml
    /// </summary>
    public partial class TimelineBackgoundPart : UserControl
    {
        public TimelineBackgoundPart()
        {
            // Loads the XAML markup; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
