/*
 * Asks for a new template name. When the name is accepted it is stored in TemplateName and the
 * window closes, so the caller reads that field after closing; otherwise the field stays empty.
 * Pressing Return in the name box runs the same check as the OK button.
 */
namespace BrinoVio
{
    using System;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for ConfigTemplate.xaml
    /// </summary>
    public partial class ConfigTemplate
    {
        public string TemplateName = "";

        public ConfigTemplate()
        {
            this.InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Allows only word characters, hyphen, dot and space, with at least one character.
            var regex = new Regex(@"^[\w\-. ]+$");
            // Blank or whitespace-only input is rejected before the pattern check, but an accepted
            // name keeps its own leading and trailing spaces.
            if (string.IsNullOrEmpty(this.TemplateNameBox.Text.Trim()))
            {
                CustomMessage.Display(Properties.Resources.EmptyName, GetWindow(this));
                return;
            }

            if (regex.IsMatch(this.TemplateNameBox.Text))
            {

                bool isError = false;
                foreach (string templateStr in MainWindow.MainSettings.Templates)
                {
                    // A stored template starts with its name plus Splitter, so this prefix test
                    // finds an exact name. With an existing "News" entry, "News" is refused but
                    // "New" is not, and the ordinal comparison also lets "news" through.
                    if (templateStr.StartsWith(this.TemplateNameBox.Text + MainWindow.MainSettings.Splitter, StringComparison.Ordinal))
                    {
                        isError = true;
                    }
                }

                if (!isError)
                {
                    this.TemplateName = this.TemplateNameBox.Text;
                    this.Close();
                }
                else
                {
                    CustomMessage.Display(Properties.Resources.ExistedName, GetWindow(this));
                }
            }
            else
            {
                CustomMessage.Display(Properties.Resources.WrongName, GetWindow(this));
            }
        }

        private void TemplateNameBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Null arguments are fine because OkClick reads neither.
                this.OkClick(null, null);
            }
        }
    }
}
