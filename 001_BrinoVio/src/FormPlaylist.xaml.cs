/*
 * Hosts a playlist control and exposes the playlist's "loop" property as a checkbox. On load the
 * window is placed near its owner and the checkbox is ticked from the current value. Each click
 * then writes the checkbox state back through IMProps.
 */
using System.Windows;
using MPLATFORMLib;

namespace BrinoVio
{
    public partial class FormPlaylist
    {
        public IMPlaylist MpPlaylist;

        public FormPlaylist()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Left = Owner.Left + 45;
            Top = Owner.Top + 60;

            if (Left <= SystemParameters.VirtualScreenLeft - Width)
                Left = 00;
            if (Top <= SystemParameters.VirtualScreenTop - Height)
                Top = 00;
            if (Left + Width >= SystemParameters.VirtualScreenWidth)
                Left = SystemParameters.VirtualScreenWidth - Width;
            if (Top + Height >= SystemParameters.VirtualScreenHeight)
                Top = SystemParameters.VirtualScreenHeight - Height;

            string loop;
            ((IMProps) MpPlaylist).PropsGet("loop", out loop);

            // Only "true" or "1" tick the box; any other value, including null, leaves it
            // unchanged.
            if (loop == "true" || loop == "1")
                LoopCheckBox.IsChecked = true;

            mPlaylistControl1.SetControlledObject(MpPlaylist);
        }

        /// <summary>
        /// An unchecked or indeterminate box is written as "false".
        /// </summary>
        private void LoopCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            ((IMProps)MpPlaylist).PropsSet("loop", LoopCheckBox.IsChecked == true ? "true" : "false");
        }
    }
}
