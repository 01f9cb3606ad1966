using System.Windows;
using System.Windows.Media;
using MahApps.Metro.Controls;

namespace BrinoVio
{
    /// <summary>
    /// Custom colour choice for a playlist background, typed as #RRGGBB or a colour name.
    /// colorDesctiption: the colour given in (may be empty or not a colour) and the colour chosen (#RRGGBB);
    /// empty when the dialog is cancelled.
    /// </summary>
    public partial class DT_ColorDialog : MetroWindow
    {
        public string colorDesctiption;

        public DT_ColorDialog()
        {
            InitializeComponent();
            Title = Properties.Resources.SetCustomColor;
            OkButton.Content = Properties.Resources.OK;
            CancelButton.Content = Properties.Resources.Cancel;
        }

        private void DT_ColorDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The incoming text is shown as #RRGGBB, or as black when it is empty or not a colour.
            // The field is then cleared so that closing without OK hands back an empty string.
            ColorBox.Text = ToDescription(ParseColor(colorDesctiption) ?? Colors.Black);
            colorDesctiption = "";
            ColorBox.SelectAll();
            ColorBox.Focus();
        }

        private void ColorBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // OK is enabled only while the text parses, which is why OkClick can take .Value
            // without a check.
            OkButton.IsEnabled = ParseColor(ColorBox.Text).HasValue;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            colorDesctiption = ToDescription(ParseColor(ColorBox.Text).Value);
            Close();
        }

        private static Color? ParseColor(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            try
            {
                return (Color)ColorConverter.ConvertFromString(text.Trim());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Alpha is dropped: "Red" and "#80FF0000" both become "#FF0000".
        /// </summary>
        private static string ToDescription(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }
}
