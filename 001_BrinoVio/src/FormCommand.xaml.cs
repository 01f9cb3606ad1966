/*
 * A dialog that loads a playlist item's command and parameters into two text boxes and writes the
 * trimmed text back on OK. MPPlaylistItem must be set before the window loads.
 */
using System.Windows;
using MPLATFORMLib;

namespace BrinoVio
{
    /// <summary>
    /// Edits the command and parameters of a command item of a playlist.
    /// </summary>
    public partial class FormCommand
    {
        public MItem MPPlaylistItem;

        /// <summary>
        /// The third value read with the command is kept as it is and passed back on OK, because
        /// the dialog has no field for it.
        /// </summary>
        private object _commandValue;

        public FormCommand()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = Properties.Resources.Commandsettings;
            string command;
            string parameters;
            MPPlaylistItem.ItemCommandGet(out command, out parameters, out _commandValue);
            CommandBox.Text = command;
            ParametersBox.Text = parameters;
            CommandBox.Focus();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            MPPlaylistItem.ItemCommandSet(CommandBox.Text.Trim(), ParametersBox.Text.Trim(), _commandValue);
            DialogResult = true;
        }
    }
}
