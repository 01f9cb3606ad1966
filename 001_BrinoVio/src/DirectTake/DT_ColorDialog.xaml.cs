using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MahApps.Metro.Controls;

namespace BrinoVio
{
    /// <summary>
    /// Custom colour choice for a playlist background.
    /// colorDesctiption: the colour given in (may be empty or not a colour) and the colour chosen (#RRGGBB);
    /// empty when the dialog is cancelled.
    /// </summary>
    public partial class DT_ColorDialog : MetroWindow
    {
        public string colorDesctiption;
        private bool _isOk;

        public DT_ColorDialog()
        {
            InitializeComponent();
            Title = Properties.Resources.SetCustomColor;
            OkButton.Content = Properties.Resources.OK;
            CancelButton.Content = Properties.Resources.Cancel;
        }

        private void DT_ColorDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            Color color = ParseColor(colorDesctiption) ?? Colors.Black;
            ColorBox.Text = ToDescription(color);
            ColorBox.SelectAll();
            ColorBox.Focus();
        }

        private void PickButton_Click(object sender, RoutedEventArgs e)
        {
            Color color = ParseColor(ColorBox.Text) ?? Colors.Black;
            using (var dialog = new System.Windows.Forms.ColorDialog
            {
                FullOpen = true,
                Color = System.Drawing.Color.FromArgb(color.R, color.G, color.B)
            })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ColorBox.Text = ToDescription(Color.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B));
                }
            }
        }

        private void ColorBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Color? color = ParseColor(ColorBox.Text);
            ColorPreview.Background = color.HasValue ? new SolidColorBrush(color.Value) : null;
            OkButton.IsEnabled = color.HasValue;
        }

        private void ColorBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && OkButton.IsEnabled)
            {
                OkClick(null, null);
            }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            colorDesctiption = ToDescription(ParseColor(ColorBox.Text) ?? Colors.Black);
            _isOk = true;
            Close();
        }

        private void DT_ColorDialog_OnClosing(object sender, CancelEventArgs e)
        {
            if (!_isOk)
            {
                colorDesctiption = "";
            }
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

        private static string ToDescription(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }
}
