/*
 * Edits one MWriterClass. SetControlledObject fills the format box from the writer's "format"
 * configuration and applies the selection. Applying a format refills the video and audio codec
 * boxes from "format::video" and "format::audio" and applies their selections too. While boxes
 * refill, their handlers are detached; afterwards the handlers are called directly with a null
 * event, so the writer receives each box's value once. GetName and GetConfig give the destination
 * and the full configuration string. UpdateState shows the state and the recorded video time, and
 * locks the settings while the writer runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MPLATFORMLib;

namespace BrinoVio
{
    /// <summary>
    /// One writer of the multi-capture list: its destination, format and codecs, and its state.
    /// </summary>
    public partial class SimpleWriter : UserControl
    {
        public MWriterClass SampleWriter;

        public SimpleWriter()
        {
            InitializeComponent();
        }

        public void SetControlledObject(MWriterClass writer)
        {
            SampleWriter = writer;
            FormatBox.SelectionChanged -= FormatBox_SelectionChanged;
            FillConfigBox("format", FormatBox);
            FormatBox.SelectionChanged += FormatBox_SelectionChanged;
            // Called directly because the refill ran with the handler detached; a null event is
            // allowed here.
            FormatBox_SelectionChanged(null, null);
            UpdateState();
        }

        /// <summary>
        /// The destination file; empty when none is set.
        /// </summary>
        public string GetName()
        {
            return DestinationPath.Text.Trim();
        }

        /// <summary>
        /// The writer's configuration as WriterNameSet takes it.
        /// </summary>
        public string GetConfig()
        {
            string config;
            SampleWriter.ConfigGetAll(1, out config);
            return config;
        }

        public void UpdateState()
        {
            eMState state = default(eMState);
            SampleWriter.ObjectStateGet(out state);
            string videoTime;
            // A null or empty value is shown as "0".
            SampleWriter.PropsGet("stat::video_time", out videoTime);
            StateText.Text = MHelpers.StateToString(state) + " " + Properties.Resources.WSVideoTime + " " +
                             (string.IsNullOrEmpty(videoTime) ? "0" : videoTime);
            // Settings can be changed only while the writer is neither running nor paused.
            SettingsPanel.IsEnabled = state != eMState.eMS_Running && state != eMState.eMS_Paused;
        }

        private void FillConfigBox(string type, ComboBox box)
        {
            box.Items.Clear();
            int count;
            SampleWriter.ConfigGetCount(type, out count);
            string name = null;
            for (int i = 0; i < count; i++)
            {
                // The name is passed by ref and reused on each pass.
                SampleWriter.ConfigGetByIndex(type, i, ref name);
                box.Items.Add(name);
            }

            string current;
            IMAttributes attributes;
            SampleWriter.ConfigGet(type, out current, out attributes);
            // If the current value is null or not listed, the first entry is selected; an empty
            // list gives -1. For example, with current "X" and items A and B, index -1 falls back
            // to 0, which selects A.
            int index = current != null ? box.Items.IndexOf(current) : -1;
            box.SelectedIndex = index >= 0 ? index : (box.Items.Count > 0 ? 0 : -1);
        }

        private void FormatBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e != null)
                e.Handled = true;
            if (FormatBox.SelectedItem == null)
                return;

            IMAttributes attributes;
            SampleWriter.ConfigSet("format", FormatBox.SelectedItem.ToString(), out attributes);

            VideoCodecBox.SelectionChanged -= CodecBox_SelectionChanged;
            AudioCodecBox.SelectionChanged -= CodecBox_SelectionChanged;
            FillConfigBox("format::video", VideoCodecBox);
            FillConfigBox("format::audio", AudioCodecBox);
            VideoCodecBox.SelectionChanged += CodecBox_SelectionChanged;
            AudioCodecBox.SelectionChanged += CodecBox_SelectionChanged;
            // Each codec box's Tag is the configuration name passed to ConfigSet.
            CodecBox_SelectionChanged(VideoCodecBox, null);
            CodecBox_SelectionChanged(AudioCodecBox, null);
        }

        private void CodecBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e != null)
                e.Handled = true;
            var box = (ComboBox)sender;
            if (box.SelectedItem == null)
                return;

            IMAttributes attributes;
            SampleWriter.ConfigSet(box.Tag.ToString(), box.SelectedItem.ToString(), out attributes);
        }

        private void DestinationSet_Click(object sender, RoutedEventArgs e)
        {
            var save = new SaveFileDialog
            {
                OverwritePrompt = MainWindow.MainSettings.IsRenaming != "False"
            };

            string format;
            IMAttributes attributes;
            SampleWriter.ConfigGet("format", out format, out attributes);
            int count;
            string extensionList;
            // The extensions attribute is a comma-separated list.
            attributes.AttributesHave("extensions", out count, out extensionList);

            if (string.IsNullOrEmpty(extensionList))
            {
                save.Filter = "All Files (*.*)|*.*";
            }
            else
            {
                // For example, "mp4,mov" gives "*.mp4;*.mov", which is used both in the label and
                // as the pattern, followed by an All Files entry.
                string filter = "*." + string.Join(";*.", extensionList.Split(','));
                save.Filter = format + " Files (" + filter + ")|" + filter + "|All Files (*.*)|*.*";
            }

            if (save.ShowDialog(Window.GetWindow(this)) == true)
            {
                // A cancelled dialog keeps the previous path.
                DestinationPath.Text = save.FileName;
            }
        }
    }
}
