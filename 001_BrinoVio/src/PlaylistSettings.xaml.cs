/*
 * A settings window for an MPLATFORMLib playlist. SetCOntrolledObject stores the playlist and
 * shows its item count and total duration. It also copies the loop and overlay properties into
 * checkboxes and fills the scale-type and mode combo boxes from the playlist's current values.
 * After that, each checkbox or combo handler writes its change straight back to the stored
 * playlist through PropsSet or FormatVideoSet. A scale-type change also raises UpdatePreview, and
 * SetPosition places the window next to its Owner.
 */
using MahApps.Metro.Controls;
using MPLATFORMLib;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrinoVio
{
    public partial class PlaylistSettings : MetroWindow
    {
        /// <summary>
        /// Assigned only in SetCOntrolledObject; every handler below reads or writes the playlist
        /// through this field.
        /// </summary>
        private MPlaylistClass _settingsPlaylist;

        public PlaylistSettings()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Bubbling routed event that travels up the element tree from this window; it is raised
        /// only after a scale-type change.
        /// </summary>
        public static readonly RoutedEvent UpdatePreviewEvent
    = EventManager.RegisterRoutedEvent("UpdatePreview", RoutingStrategy.Bubble,
    typeof(RoutedEventHandler), typeof(PlaylistSettings));
        public event RoutedEventHandler UpdatePreview
        {
            add { AddHandler(UpdatePreviewEvent, value); }
            remove { RemoveHandler(UpdatePreviewEvent, value); }
        }

        /// <summary>
        /// Count and length come from one PlaylistGetCount call; for example, a length of 3725.5
        /// seconds becomes "01:02:05.500" in the info label.
        /// </summary>
        public void SetCOntrolledObject(MPlaylistClass source)
        {
            _settingsPlaylist = source;
            _settingsPlaylist.PlaylistGetCount(out int count, out double length);
            var ts = TimeSpan.FromSeconds(length);
            string timeCode = String.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);
            string itm = Properties.Resources.PSItms;
            // The singular resource is used only for exactly one item; zero and larger counts use
            // the plural one.
            if (count == 1) itm = Properties.Resources.PSItm;

            InfoLabel.Content =
                Properties.Resources.PSTotal + " "
                + count + " " + itm + " " +
                Properties.Resources.PSDuration + " " + timeCode;

            // Each property turns its box on only for "true" or "1"; any other value, including
            // null, leaves the box as it was.
            _settingsPlaylist.PropsGet("loop", out string Looped);
            if (Looped == "true" || Looped == "1")
            {
                LoopCheckBox.IsChecked = true;
            }
            _settingsPlaylist.PropsGet("object::overlay_waveform", out string GotWaveOverlay);
            if (GotWaveOverlay == "true" || GotWaveOverlay == "1")
            {
                WaveOverlayCheck.IsChecked = true;
            }
            _settingsPlaylist.PropsGet("object::overlay_rms", out string GotRmsOverlay);
            if (GotRmsOverlay == "true" || GotRmsOverlay == "1")
            {
                RmsCheckBox.IsChecked = true;
            }
            // The combo boxes are filled last because both fillers read the playlist stored above.
            FillScaleTypeBox();
            FillModeCombobox();
        }

        private void FillScaleTypeBox()
        {
            // The handler is detached while items are added and selected, so filling the box does
            // not write the format back or raise UpdatePreview. It is reattached at the end.
            ScaleTypeBox.SelectionChanged -= SetPlaylistScaleType;

            _settingsPlaylist.FormatVideoGet(eMFormatType.eMFT_Output, out M_VID_PROPS videoProps, out _, out _);

            ComboBoxItem item = new ComboBoxItem { Content = Properties.Resources.Default, Tag = eMScaleType.eMST_Default };
            ScaleTypeBox.Items.Add(item);
            // Each item's Tag holds its eMScaleType; the item matching the playlist's current
            // output scale type is selected.
            if (videoProps.eScaleType == (eMScaleType)item.Tag)
                ScaleTypeBox.SelectedItem = item;

            item = new ComboBoxItem { Content = Properties.Resources.Crop, Tag = eMScaleType.eMST_Crop };
            ScaleTypeBox.Items.Add(item);
            if (videoProps.eScaleType == (eMScaleType)item.Tag)
                ScaleTypeBox.SelectedItem = item;

            item = new ComboBoxItem { Content = Properties.Resources.Letter, Tag = eMScaleType.eMST_LetterBox };
            ScaleTypeBox.Items.Add(item);
            if (videoProps.eScaleType == (eMScaleType)item.Tag)
                ScaleTypeBox.SelectedItem = item;

            item = new ComboBoxItem { Content = Properties.Resources.None, Tag = eMScaleType.eMST_None };
            ScaleTypeBox.Items.Add(item);
            if (videoProps.eScaleType == (eMScaleType)item.Tag)
                ScaleTypeBox.SelectedItem = item;

            item = new ComboBoxItem { Content = Properties.Resources.NoScale, Tag = eMScaleType.eMST_NoScale };
            ScaleTypeBox.Items.Add(item);
            if (videoProps.eScaleType == (eMScaleType)item.Tag)
                ScaleTypeBox.SelectedItem = item;

            // If the current scale type matches no item, the first item (Default) is selected
            // without any write to the playlist.
            if (ScaleTypeBox.SelectedIndex < 0)
                ScaleTypeBox.SelectedIndex = 0;

            ScaleTypeBox.SelectionChanged += SetPlaylistScaleType;
        }

        private void FillModeCombobox()
        {
            PlaylistModeBox.SelectionChanged -= SetPlaylistMode;
            // The Tag strings are the literal values of "playlist.on_next", with an empty string
            // for Default. A value matching no Tag, including null, falls back to index 0 below.
            _settingsPlaylist.PropsGet("playlist.on_next", out string current);
            ComboBoxItem item = new ComboBoxItem { Content = Properties.Resources.Default, Tag = "" };
            PlaylistModeBox.Items.Add(item);
            if (item.Tag.ToString() == current)
                PlaylistModeBox.SelectedItem = item;

            item = new ComboBoxItem { Content = Properties.Resources.Stop, Tag = "stop" };
            PlaylistModeBox.Items.Add(item);
            if (item.Tag.ToString() == current)
                PlaylistModeBox.SelectedItem = item;

            item = new ComboBoxItem { Content = Properties.Resources.PauseLast, Tag = "pause_out" };
            PlaylistModeBox.Items.Add(item);
            if (item.Tag.ToString() == current)
                PlaylistModeBox.SelectedItem = item;

            item = new ComboBoxItem { Content = Properties.Resources.PauseFirst, Tag = "pause_in" };
            PlaylistModeBox.Items.Add(item);
            if (item.Tag.ToString() == current)
                PlaylistModeBox.SelectedItem = item;

            if (PlaylistModeBox.SelectedIndex < 0)
                PlaylistModeBox.SelectedIndex = 0;

            PlaylistModeBox.SelectionChanged += SetPlaylistMode;
        }


        /// <summary>
        /// An indeterminate (null) IsChecked is written as "false", the same as unchecked.
        /// </summary>
        private void SetLoop(object sender, RoutedEventArgs e)
        {
            _settingsPlaylist.PropsSet("loop", LoopCheckBox.IsChecked == true ? "true" : "false");
        }

        private void SetWaveFormOverlay(object sender, RoutedEventArgs e)
        {
            _settingsPlaylist.PropsSet("object::overlay_waveform", WaveOverlayCheck.IsChecked == true ? "true" : "false");
        }

        private void SetRMSOverlay(object sender, RoutedEventArgs e)
        {
            _settingsPlaylist.PropsSet("object::overlay_rms", RmsCheckBox.IsChecked == true ? "true" : "false");
        }


        /// <summary>
        /// Offsets this window 45 right and 60 down from the owner's top-left corner, then pulls it
        /// back if it lies off the virtual screen.
        /// </summary>
        private void SetPosition(object sender, RoutedEventArgs e)
        {
            //Use position from main window to set this 
            this.Left = this.Owner.Left + 45;
            this.Top = this.Owner.Top + 60;

            //Out of bounds check
            if (Left <= System.Windows.SystemParameters.VirtualScreenLeft - this.Width)
                Left = 0;
            // A window entirely above the top edge is moved to y 0; the left-edge check above does
            // the same for x.
            if (Top <= System.Windows.SystemParameters.VirtualScreenTop - this.Height)
                Top = 0;
            // With VirtualScreenWidth 1920, Width 400 and Left 1600, the right edge 2000
            // overhangs, so Left becomes 1520. The bottom check works the same way.
            if (Left + this.Width >= System.Windows.SystemParameters.VirtualScreenWidth)
                Left = System.Windows.SystemParameters.VirtualScreenWidth - this.Width;
            if (Top + this.Height >= System.Windows.SystemParameters.VirtualScreenHeight)
                Top = System.Windows.SystemParameters.VirtualScreenHeight - this.Height;
        }

        private void SetPlaylistMode(object sender, SelectionChangedEventArgs e)
        {
            // The selected item's Tag string is written unchanged as the new "playlist.on_next"
            // value.
            string newMode = ((ComboBoxItem)PlaylistModeBox.SelectedItem).Tag.ToString();
            _settingsPlaylist.PropsSet("playlist.on_next", newMode);
        }

        private void SetPlaylistScaleType(object sender, SelectionChangedEventArgs e)
        {
            // Reading the current output format first means only the scale type changes; the other
            // video properties are written back as they were.
            _settingsPlaylist.FormatVideoGet(eMFormatType.eMFT_Output, out M_VID_PROPS vid, out _, out _);
            vid.eScaleType = (eMScaleType)((ComboBoxItem)ScaleTypeBox.SelectedItem).Tag;
            _settingsPlaylist.FormatVideoSet(eMFormatType.eMFT_Output, ref vid);
            // Raised only after FormatVideoSet, so handlers of UpdatePreview see the new scale
            // type already applied.
            RaiseEvent(new PlaybackEventArgs(UpdatePreviewEvent, sender));
        }

    }
}
