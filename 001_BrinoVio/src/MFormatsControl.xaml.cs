/*
 * Shows an IMFormat object's output video and audio formats in two combo boxes and writes the
 * user's choice back to the object. SetControlledObject must be called first: it stores the object
 * in _format, fills both boxes and selects the format in use, and the selection handlers depend on
 * _format being set. Each handler looks up the chosen entry by its box index, sets it as the
 * output format and raises the bubbling UpdateFormat event so a parent can react.
 */
using System.Windows;
using System.Windows.Controls;
using MPLATFORMLib;

namespace BrinoVio
{
    /// <summary>
    /// Choice of the video and audio output format of an SDK object (IMFormat); raises UpdateFormat after a change.
    /// </summary>
    public partial class MFormatsControl : UserControl
    {
        /// <summary>
        /// Bubble routing lets any ancestor element listen for UpdateFormat without holding a
        /// reference to this control.
        /// </summary>
        public static readonly RoutedEvent UpdateFormatEvent = EventManager.RegisterRoutedEvent("UpdateFormat",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MFormatsControl));

        public event RoutedEventHandler UpdateFormat
        {
            add { AddHandler(UpdateFormatEvent, value); }
            remove { RemoveHandler(UpdateFormatEvent, value); }
        }

        private IMFormat _format;

        public MFormatsControl()
        {
            InitializeComponent();
        }

        public void SetControlledObject(object source)
        {
            // A source that does not implement IMFormat fails here with an InvalidCastException
            // before either box changes.
            _format = (IMFormat)source;
            VideoLabel.Content = Properties.Resources.Video;
            AudioLabel.Content = Properties.Resources.Audio;

            // The handlers are detached while a box is refilled, because clearing it and setting
            // SelectedIndex both raise SelectionChanged; if they stayed attached, they would write
            // a format back to the object that the user never picked.
            VideoFormatBox.SelectionChanged -= VideoFormatBox_SelectionChanged;
            FillVideoFormats(_format, eMFormatType.eMFT_Output, VideoFormatBox);
            VideoFormatBox.SelectionChanged += VideoFormatBox_SelectionChanged;

            AudioFormatBox.SelectionChanged -= AudioFormatBox_SelectionChanged;
            AudioFormatBox.Items.Clear();
            int count;
            _format.FormatAudioGetCount(eMFormatType.eMFT_Output, out count);
            for (int i = 0; i < count; i++)
            {
                M_AUD_PROPS audioProps;
                string name;
                _format.FormatAudioGetByIndex(eMFormatType.eMFT_Output, i, out audioProps, out name);
                AudioFormatBox.Items.Add(name);
            }
            M_AUD_PROPS currentAudio;
            int audioIndex;
            string audioName;
            _format.FormatAudioGet(eMFormatType.eMFT_Output, out currentAudio, out audioIndex, out audioName);
            // An index outside the listed range, such as -1 for a format that is not in the list,
            // leaves the box with no selection instead of throwing.
            AudioFormatBox.SelectedIndex = audioIndex >= 0 && audioIndex < count ? audioIndex : -1;
            AudioFormatBox.SelectionChanged += AudioFormatBox_SelectionChanged;
        }

        /// <summary>
        /// Lists the video formats of a type in the box and selects the one in use (none when it is not in the list).
        /// </summary>
        internal static void FillVideoFormats(IMFormat format, eMFormatType type, ComboBox box)
        {
            box.Items.Clear();
            int count;
            format.FormatVideoGetCount(type, out count);
            for (int i = 0; i < count; i++)
            {
                M_VID_PROPS videoProps;
                string name;
                format.FormatVideoGetByIndex(type, i, out videoProps, out name);
                box.Items.Add(name);
            }
            M_VID_PROPS currentVideo;
            int videoIndex;
            string videoName;
            format.FormatVideoGet(type, out currentVideo, out videoIndex, out videoName);
            // Same guard as for audio: with count 3 and videoIndex 5, SelectedIndex becomes -1.
            box.SelectedIndex = videoIndex >= 0 && videoIndex < count ? videoIndex : -1;
        }

        private void VideoFormatBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is itself a bubbling routed event, so marking it handled keeps it
            // from reaching ancestors; they hear of the change only through UpdateFormat.
            e.Handled = true;
            M_VID_PROPS videoProps;
            string name;
            // The box index matches the SDK index because FillVideoFormats added the items in
            // index order starting from 0.
            _format.FormatVideoGetByIndex(eMFormatType.eMFT_Output, VideoFormatBox.SelectedIndex, out videoProps, out name);
            _format.FormatVideoSet(eMFormatType.eMFT_Output, ref videoProps);
            RaiseEvent(new RoutedEventArgs(UpdateFormatEvent, this));
        }

        private void AudioFormatBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            M_AUD_PROPS audioProps;
            string name;
            _format.FormatAudioGetByIndex(eMFormatType.eMFT_Output, AudioFormatBox.SelectedIndex, out audioProps, out name);
            _format.FormatAudioSet(eMFormatType.eMFT_Output, ref audioProps);
            RaiseEvent(new RoutedEventArgs(UpdateFormatEvent, this));
        }
    }
}
