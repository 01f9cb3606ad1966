/*
 * Shows and edits the device settings of one live source and previews it. SetLiveObject or
 * SetControlledObject stores the source, fills the video-device box, then the line-in,
 * audio-device and input-format boxes, and starts a new MPreviewClass on that source that draws
 * into PreviewPanel. Each box's SelectionChanged handler writes the choice back to the source
 * through IMDevice or IMFormat. Handlers are detached while a box is refilled, so filling it does
 * not set a device again. The source is cast to IMDevice, IMFormat and IMObject, so it must
 * implement all three.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MPLATFORMLib;

namespace BrinoVio
{
    /// <summary>
    /// The settings of a live source (a live object, or a live item of a playlist): its video device, line-in and
    /// input format and its audio device, with a preview. Choosing a device starts the source; &lt;None&gt; closes it.
    /// </summary>
    public partial class MLiveControl : UserControl
    {
        /// <summary>
        /// The chosen video device name is compared with this entry: selecting it closes the source
        /// instead of starting it.
        /// </summary>
        private const string NoDevice = "<None>";

        /// <summary>
        /// Holds an MLiveClass or an MItem as object; each use casts it to the interface that call
        /// needs.
        /// </summary>
        private object _liveObject;
        private MPreviewClass _preview;

        public MLiveControl()
        {
            InitializeComponent();
        }

        public void SetLiveObject(MLiveClass live)
        {
            SetObject(live);
        }

        public void SetControlledObject(MItem item)
        {
            SetObject(item);
        }

        /// <summary>
        /// Silences and stops the preview (the window showing it closes).
        /// </summary>
        public void DisableAudio()
        {
            if (_preview == null)
                return;
            // Turns the preview off before the object is closed.
            _preview.PreviewEnable(string.Empty, 0, 0);
            _preview.ObjectClose();
            // Clearing the field makes a second call return early and stops FormsHost_SizeChanged
            // from using a closed preview.
            _preview = null;
        }

        /// <summary>
        /// Saves the frame the preview shows now (the source's) to an image file.
        /// </summary>
        public void FrameCatch(object sender, RoutedEventArgs e)
        {
            MFrame frame;
            // Reads the frame from _preview, so SetObject must have run first.
            _preview.ObjectFrameGet(out frame, string.Empty);

            var saveFileDialog = new SaveFileDialog
            {
                Title = Properties.Resources.FrameGrabTitle,
                Filter = "PNG files (*.png)|*.png|JPEG files|*.jpg;*.jpeg|BMP files|*.bmp|TIFF files|*.tiff"
            };
            if (saveFileDialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                frame.FrameVideoSaveToFile(saveFileDialog.FileName);
            }
            // Releases the COM frame whether the dialog was accepted or cancelled.
            if (Marshal.IsComObject(frame)) Marshal.ReleaseComObject(frame);
        }

        private void SetObject(object source)
        {
            _liveObject = source;

            // Setting SelectedIndex while filling would otherwise call DeviceSet and restart the
            // source.
            VideoDeviceBox.SelectionChanged -= VideoDeviceBox_SelectionChanged;
            FillDeviceBox(VideoDeviceBox);
            VideoDeviceBox.SelectionChanged += VideoDeviceBox_SelectionChanged;
            FillSettings();

            // Closes any preview of a previous source, so only one preview is ever attached to
            // PreviewPanel.
            DisableAudio();
            _preview = new MPreviewClass();
            // The panel's window handle is passed as a 32-bit integer; the preview draws into that
            // window.
            _preview.PreviewWindowSet(string.Empty, PreviewPanel.Handle.ToInt32());
            _preview.PreviewEnable(string.Empty, 1, 1);
            _preview.ObjectStart(_liveObject);
        }

        /// <summary>
        /// The line-in, format and audio device of the chosen video device.
        /// </summary>
        private void FillSettings()
        {
            LineInBox.SelectionChanged -= DeviceBox_SelectionChanged;
            AudioDeviceBox.SelectionChanged -= DeviceBox_SelectionChanged;
            FillDeviceBox(LineInBox);
            FillDeviceBox(AudioDeviceBox);
            LineInBox.SelectionChanged += DeviceBox_SelectionChanged;
            AudioDeviceBox.SelectionChanged += DeviceBox_SelectionChanged;

            VideoFormatBox.SelectionChanged -= VideoFormatBox_SelectionChanged;
            MFormatsControl.FillVideoFormats((IMFormat)_liveObject, eMFormatType.eMFT_Input, VideoFormatBox);
            // The box is disabled when the source reports no input formats.
            VideoFormatBox.IsEnabled = VideoFormatBox.Items.Count > 0;
            VideoFormatBox.SelectionChanged += VideoFormatBox_SelectionChanged;
        }

        /// <summary>
        /// Lists the devices of the box's type (its Tag) and selects the one in use.
        /// </summary>
        private void FillDeviceBox(ComboBox box)
        {
            // The box's Tag holds the device type string that is passed to DeviceGetCount,
            // DeviceGetByIndex and DeviceGet.
            string type = box.Tag.ToString();
            var device = (IMDevice)_liveObject;
            box.Items.Clear();
            int count;
            device.DeviceGetCount(0, type, out count);
            for (int i = 0; i < count; i++)
            {
                string name, target;
                device.DeviceGetByIndex(0, type, i, out name, out target);
                box.Items.Add(name);
            }
            // An empty list disables the box.
            box.IsEnabled = count > 0;

            string current, param;
            int index;
            device.DeviceGet(type, out current, out param, out index);
            // IndexOf gives -1 when the device in use is not listed, which leaves the box with no
            // selection.
            box.SelectedIndex = box.Items.IndexOf(current);
        }

        private void VideoDeviceBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marked handled so the event does not bubble further up the tree.
            e.Handled = true;
            string name = VideoDeviceBox.SelectedItem.ToString();
            try
            {
                ((IMDevice)_liveObject).DeviceSet("video", name, string.Empty);
                if (name == NoDevice)
                    ((IMObject)_liveObject).ObjectClose();
                else
                    ((IMObject)_liveObject).ObjectStart(null);
            }
            catch (Exception)
            {
                CustomMessage.Display(Properties.Resources.DeviceStartError, Window.GetWindow(this));
            }
            // Runs even after a failure, because the line-in, audio and format lists depend on the
            // video device now in use.
            FillSettings();
        }

        private void DeviceBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            var box = (ComboBox)sender;
            try
            {
                ((IMDevice)_liveObject).DeviceSet(box.Tag.ToString(), box.SelectedItem.ToString(), string.Empty);
            }
            catch (Exception)
            {
                CustomMessage.Display(Properties.Resources.DeviceSetError, Window.GetWindow(this));
            }
        }

        private void VideoFormatBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            // The selected index is used as the format index, so the box's items must be in the
            // order of the source's input format list.
            M_VID_PROPS videoProps;
            string name;
            ((IMFormat)_liveObject).FormatVideoGetByIndex(eMFormatType.eMFT_Input, VideoFormatBox.SelectedIndex, out videoProps, out name);
            try
            {
                ((IMFormat)_liveObject).FormatVideoSet(eMFormatType.eMFT_Input, ref videoProps);
            }
            catch (Exception)
            {
                CustomMessage.Display(Properties.Resources.DeviceSetError, Window.GetWindow(this));
            }
        }

        private void FormsHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Passes the window again after a resize so the preview follows the panel's new size.
            if (_preview != null)
                _preview.PreviewWindowSet(string.Empty, PreviewPanel.Handle.ToInt32());
        }
    }
}
