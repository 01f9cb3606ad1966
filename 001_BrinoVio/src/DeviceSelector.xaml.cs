/*
 * Lets the user choose a live video input or an output renderer and set up the input's video
 * format, line-in, external audio, LTC timecode source and audio channel map, writing each choice
 * straight into MPLATFORMLib objects as it is made. SetControlledObject starts a worker thread
 * that creates MPDevice and Renderer and lists their devices, then hands the results to the UI
 * thread through Dispatcher.Invoke. SetUpdatedDevice is the other entry point, for editing an
 * existing live or renderer object with the video list locked to its current device. Selection
 * handlers call DeviceSet, PropsSet or FormatVideoSet at once. Most refill routines detach their
 * own SelectionChanged handler while clearing a list, so that programmatic changes do not re-enter
 * them. _previousSelected is shared by the video handlers so they can roll back a device that
 * could not be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using MahApps.Metro.Controls;
using MPLATFORMLib;
using BrinoVio.Properties;

namespace BrinoVio
{
    public partial class DeviceSelector
    {
        /// <summary>
        /// Live input object that every input-side DeviceSet, PropsSet and FormatVideoSet in this
        /// window targets; it is either created in SetObjectBody or supplied by SetUpdatedDevice.
        /// </summary>
        public MLiveClass MPDevice;
        /// <summary>
        /// True once the selected video entry has been applied as an output renderer;
        /// FillDevTypeBox reads it to preselect Output rather than Input.
        /// </summary>
        public bool isRenderer;
        /// <summary>
        /// Output object that receives the renderer, line-out, keying and line-in choices; it is
        /// either created in SetObjectBody or supplied by SetUpdatedDevice.
        /// </summary>
        public MRendererClass Renderer;
        /// <summary>
        /// After enumeration, holds the number of video input entries counted before renderer names
        /// are appended, so entries at this index or higher came from AddRenderers.
        /// </summary>
        private int _divider = 1000;
        private bool _isUpdate;
        /// <summary>
        /// Backing list for comboBoxVideo: input devices in enumeration order, then renderer names
        /// not already present.
        /// </summary>
        private List<string> videoSourcesList = new List<string>();
        /// <summary>
        /// Index of the last video entry applied successfully, restored into comboBoxVideo when
        /// DeviceSet fails; starts at -1 and is also set to the "&lt;None&gt;" entry's index during
        /// enumeration.
        /// </summary>
        private int _previousSelected = -1;
        /// <summary>
        /// Set by the OK button so DeviceSelector_OnClosing skips its last-tab prompt.
        /// </summary>
        private bool OkButtonPressed;
        /// <summary>
        /// Input audio format passed by ref to FormatAudioSet: 16 channels, 16 bits, 48000 Hz. It
        /// is rebuilt before each use.
        /// </summary>
        M_AUD_PROPS audioFormat;
        /// <summary>
        /// Set when the user confirms closing while fewer than two tabs exist; read by code that
        /// owns this window.
        /// </summary>
        public bool CloseOnLastDevice;
        /// <summary>
        /// True when SetUpdatedDevice was given a renderer; it forces
        /// ComboBoxAvSelectedIndexChanged into its renderer branch whatever DevTypeBox shows.
        /// </summary>
        private bool isRendererUpdate;

        public DeviceSelector()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Shows the loading ring in place of the main grid until the background fill ends. The
        /// video handler is detached here and reattached in SetObjectBody, so swapping ItemsSource
        /// does not apply a device halfway through. Call this on the UI thread.
        /// </summary>
        public void SetControlledObject(MLiveClass source, MRendererClass render)
        {
            MainGrid.Visibility = Visibility.Hidden;
            LoadingRing.Visibility = Visibility.Visible;
            comboBoxVideo.SelectionChanged -= ComboBoxAvSelectedIndexChanged;

            // Device enumeration runs on its own thread so the window stays responsive while
            // MPLATFORMLib queries hardware.
            var thread = new Thread(SetObjectBody) { Name = "FillDeviSelector" };
            thread.Start();
        }

        /// <summary>
        /// Worker-thread body: builds fresh MPDevice and Renderer objects, collects input and
        /// renderer names into videoSourcesList, and touches controls only inside the
        /// Dispatcher.Invoke block at the end.
        /// </summary>
        private void SetObjectBody()
        {
            MPDevice = new MLiveClass();
            // These properties are set before any device is chosen, so every device applied later
            // starts with them.
            MPDevice.PropsSet("object::input.buffers", "3");
            MPDevice.PropsSet("object::no_signal.picture",MainWindow.MainSettings.NoSignalImage);
            MPDevice.PropsSet("_directtake_", "true");
            
            Renderer = new MRendererClass();
            // The setting is lower-cased before it is passed on, so a stored "True" is sent as
            // "true".
            Renderer.PropsSet("output.10bit", MainWindow.MainSettings.Use10bit.ToLower());
            Renderer.PropsSet("_directtake_", "true");
            int videoCount;
            MPDevice.DeviceGetCount(0, "video", out videoCount);
            for (var i = 0; i < videoCount; i++)
            {
                string devTypeName, devTargetTypeName;
                MPDevice.DeviceGetByIndex(0, "video", i, out devTypeName,
                    out devTargetTypeName);
                // The "<None>" entry is shown under the localized playlist-only label, and its
                // index becomes the rollback target if a later device cannot be set.
                if (devTypeName == "<None>")
                {
                    _previousSelected = i;
                    devTypeName = Properties.Resources.PlaylistOnlyMode;
                }
                videoSourcesList.Add(devTypeName);
            }
            _divider = videoSourcesList.Count;
            // A renderer enumeration failure is swallowed, so input devices still appear on their
            // own.
            try
            {
                AddRenderers();
            }
            catch (Exception){}
           
            // Invoke blocks the worker until the UI update is done; every control is filled here
            // on the UI thread.
            Dispatcher.Invoke(new Action(() =>
                {
                    comboBoxVideo.ItemsSource = videoSourcesList;
                    comboBoxVideo.Tag = "video";
                    FillCombo("ext_audio", comboBoxAudio);
                    // The handler is reattached before index 0 is selected, so that selection
                    // applies the first device and fills the dependent combos.
                    comboBoxVideo.SelectionChanged += ComboBoxAvSelectedIndexChanged;
                    comboBoxVideo.SelectedIndex = 0;
                    try
                    {
                        // The channel map is read only after the ext_audio combo is filled,
                        // because RedrawAudioMap checks comboBoxAudio.SelectedIndex; errors are
                        // ignored and leave the toggles as they were.
                        MakeAudioMap();
                        RedrawAudioMap();
                    }
                    catch{}
                    LoadingRing.Visibility = Visibility.Hidden;
                    LoadingRing.IsActive = false;
                    MainGrid.Visibility = Visibility.Visible;
                }));
           
        }

        /// <summary>
        /// Loads "object::audio_channels" into the ToggleButtons of AudioMapGrid, whose Tags are
        /// channel pairs such as "0,1". An empty value leaves every toggle checked, "-1" leaves all
        /// of them unchecked, and any other value is split into pairs that check matching Tags.
        /// Example: "0,1,4,5" gives i=0 → "0,1" and i=2 → "4,5". With an odd count, the last i+1
        /// goes out of range and that pair is skipped by the catch.
        /// </summary>
        void MakeAudioMap()
        {
            string channelsAudio;
                MPDevice.PropsGet("object::audio_channels", out channelsAudio);
                EnableAudioMap(true);
            if (!string.IsNullOrEmpty(channelsAudio))
            {
                // A non-empty value first clears every toggle, so only the pairs listed in the
                // property end up checked.
                EnableAudioMap(false);
                if (channelsAudio != "-1")
                {
                    string[] channelList = channelsAudio.Split(',');
                    for (int i = 0; i < channelList.Count(); i += 2)
                    {
                        try
                        {
                            string channelPair = channelList[i] + "," + channelList[i + 1];
                            foreach (object obj in AudioMapGrid.Children)
                            {
                                var toggle = obj as System.Windows.Controls.Primitives.ToggleButton;
                                if (toggle != null && toggle.Tag.ToString() == channelPair)
                                {
                                    toggle.IsChecked = true;
                                }
                            }
                        }
                        catch (Exception){}
                    }
                }
            }
        }

        /// <summary>
        /// Sets IsChecked on every ToggleButton child and skips other child types.
        /// </summary>
        private void EnableAudioMap(bool isEnabled)
        {
           
                foreach (object obj in AudioMapGrid.Children)
                {

                    var toggle = obj as System.Windows.Controls.Primitives.ToggleButton;
                    if (toggle != null)
                    {
                        toggle.IsChecked = isEnabled;
                    }
                }
        }

        /// <summary>
        /// Appends each renderer name not already in videoSourcesList, so a device that is both an
        /// input and an output appears only once, at its input position.
        /// </summary>
        private void AddRenderers()
        {
            int rendererCount;
            Renderer.DeviceGetCount(0, "renderer", out rendererCount);
            for (var i = 0; i < rendererCount; i++)
            {
                string devTypeName, devTargetTypeName;
                Renderer.DeviceGetByIndex(0, "renderer", i, out devTypeName,
                    out devTargetTypeName);
                bool equals = false;
                foreach (var vSource in videoSourcesList)
                {
                    equals = vSource.Equals(devTypeName);
                    if (equals)
                    {
                        break;
                    }
                }
                if (!equals)
                {
                    videoSourcesList.Add(devTypeName);
                }
            }
           
        }

        /// <summary>
        /// The flag is set before Close so the closing handler does not prompt. The fixed
        /// 16-channel, 16-bit, 48 kHz input format is applied once more, and any failure is ignored
        /// so the dialog still returns true.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            OkButtonPressed = true;
            audioFormat = new M_AUD_PROPS
                    {
                        nChannels = 16,
                        nTrackSplitBits = 0,
                        nBitsPerSample = 16,
                        nSamplesPerSec = 48000
                    };
            try
            {


                MPDevice.FormatAudioSet(eMFormatType.eMFT_Input, ref audioFormat);
                
            }
            catch (Exception){}
            DialogResult = true;
            Close();
            _isUpdate = true;
         
        }


        /// <summary>
        /// Clears cbxType, fills it with MPDevice's devices of strType in enumeration order, tags
        /// it with strType for the handlers, and selects the device currently set. Because the fill
        /// keeps enumeration order, an item's position equals its DeviceGetByIndex index, which
        /// SetExtAudioDevice relies on.
        /// </summary>
        private void FillCombo(string strType, ComboBox cbxType)
        {
            if (strType == "video")
            {
                // The handlers are detached during Clear and Add so that rebuilding the list does
                // not apply devices; they are reattached before the current device is selected.
                cbxType.SelectionChanged -= ComboBoxAvSelectedIndexChanged;
            }

            if (strType == "ext_audio")
            {
                cbxType.SelectionChanged -= SetExtAudioDevice;
            }
            cbxType.Items.Clear();
            cbxType.Tag = strType;

            int count;
            MPDevice.DeviceGetCount(0, strType, out count);
            // With no devices, the combo is disabled and left empty, and the method returns before
            // any selection is made.
            cbxType.IsEnabled = count > 0;
            if (count <= 0) return;
            for (int i = 0; i < count; i++)
            {
                string devTypeName, devTargetTypeName;
                MPDevice.DeviceGetByIndex(0, strType, i,
                                          out devTypeName,
                                          out devTargetTypeName);
                if (strType == "video" && devTypeName == "<None>")
                {
                    _previousSelected = i;
                    devTypeName = Properties.Resources.PlaylistOnlyMode;
                }
                cbxType.Items.Add(devTypeName);
            }

            if (strType == "video")
            {
                cbxType.SelectionChanged += ComboBoxAvSelectedIndexChanged;
            }

            if (strType == "ext_audio")
            {
                cbxType.SelectionChanged += SetExtAudioDevice;
            }

            try
            {
                int nCurrent;
                string devTargetType, devType;

                MPDevice.DeviceGet(strType, out devType, out devTargetType, out nCurrent);
                // An empty current name selects the first entry. A name missing from the list
                // gives IndexOf -1, which leaves no selection. An exception also falls back to the
                // first entry.
                cbxType.SelectedIndex = devType != ""? cbxType.Items.IndexOf(devType) : 0;


            }
            catch
            {
                cbxType.SelectedIndex = 0;
            }
            // For video at index 0, the handler is called directly with null event args, which it
            // does not read.
            if (strType == "video" && cbxType.SelectedIndex == 0)
            {
                ComboBoxAvSelectedIndexChanged(cbxType, null);
            }



           }

        /// <summary>
        /// Lists MPDevice's input video formats through IMFormat and selects the one currently set;
        /// a negative current index falls back to 0. Only "video" is filled, and other types just
        /// get their Tag. The handler is reattached before SelectedIndex is set, so that selection
        /// calls FormatVideoSet with the chosen format.
        /// </summary>
        private void FillComboFomat(string strType, ComboBox cbxTarget)
        {
            cbxTarget.SelectionChanged -= ComboBoxAvfSelectedIndexChanged;
            cbxTarget.Items.Clear();
            cbxTarget.SelectionChanged += ComboBoxAvfSelectedIndexChanged;
          
            if (strType == "video")
            {
                int count;
                ((IMFormat)MPDevice).FormatVideoGetCount(eMFormatType.eMFT_Input, out count);
                cbxTarget.IsEnabled = count > 0;
                if (count > 0)
                {
                    M_VID_PROPS videoFormat;
                    string videoStr;
                    int i;
                    for (i = 0; i < count; i++)
                    {
                        ((IMFormat)MPDevice).FormatVideoGetByIndex(eMFormatType.eMFT_Input, i, out videoFormat,
                                                       out videoStr);
                        cbxTarget.Items.Add(videoStr);
                    }

                    ((IMFormat)MPDevice).FormatVideoGet(eMFormatType.eMFT_Input, out videoFormat, out i, out videoStr);
                    cbxTarget.SelectedIndex = i > 0 ? i : 0;
                }
            }
            cbxTarget.Tag = strType;
        }

        /// <summary>
        /// Handles comboBoxVideo and other combos by their Tag. A video change first rebuilds
        /// DevTypeBox, so the Output test below sees the choice for the new entry. Because
        /// &amp;&amp; binds tighter than ||, isRendererUpdate alone sends control to the renderer
        /// branch.
        /// </summary>
        private void ComboBoxAvSelectedIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox) sender;
            var strType = (string) comboBox.Tag;
            if (strType == "video")
            {
                FillDevTypeBox();
            }
            if (strType == "video" && DevTypeBox.SelectedItem.ToString()== Properties.Resources.Output || isRendererUpdate)
            {
                try
                {
                    if (MPDevice != null)
                    {
                        // The renderer branch releases the live input by setting it to "<None>",
                        // then sets the renderer and picks the first line-out, keying and line-in
                        // sub-devices whenever each list is non-empty.
                        MPDevice.DeviceSet("video", "<None>", "");
                    }

                    Renderer.DeviceSet("renderer", (string)comboBox.SelectedItem, "");
                    var count = 0;
                    var lineOutDevice = string.Empty;
                    Renderer.DeviceGetCount(0, "renderer::line-out", out count);
                    string outTargTabl;
                    if (count > 0)
                    {
                        Renderer.DeviceGetByIndex(0, "renderer::line-out", 0, out lineOutDevice, out outTargTabl);
                        Renderer.DeviceSet("renderer::line-out", lineOutDevice, "");
                    }

                    var keyDevice = string.Empty;
                    Renderer.DeviceGetCount(0, "renderer::keying", out count);
                    if (count > 0)
                    {
                        Renderer.DeviceGetByIndex(0, "renderer::keying", 0, out keyDevice, out outTargTabl);
                        Renderer.DeviceSet("renderer::keying", keyDevice, "");
                    }

                    var lineInDevice = string.Empty;
                    Renderer.DeviceGetCount(0, "renderer::line-in", out count);
                    if (count > 0)
                    {
                        Renderer.DeviceGetByIndex(0, "renderer::line-in", 0, out lineInDevice, out outTargTabl);
                        Renderer.DeviceSet("renderer::line-in", lineInDevice, "");
                    }

                    isRenderer = true;
                    AudioGroupBox.Visibility = Visibility.Collapsed;
                    _previousSelected = comboBox.SelectedIndex;
                }
                catch
                {
                    // On failure the video combo goes back to _previousSelected, which raises this
                    // handler again for the earlier entry.
                    CustomMessage.Display(Properties.Resources.DeviceSetError, GetWindow(this));
                    comboBox.SelectedIndex = _previousSelected;
                }

            }
            else
            {
                AudioGroupBox.Visibility = Visibility.Visible;
                isRenderer = false;


                try
                {
                    var devName = (string) comboBox.SelectedItem;

                    // The playlist-only label maps back to "<None>"; with no input device the
                    // audio panel is hidden and the dependent combos are not refilled.
                    if (strType == "video" && devName == Properties.Resources.PlaylistOnlyMode)
                    {
                        devName = "<None>";
                         AudioGroupBox.Visibility = Visibility.Collapsed;

                         MPDevice.DeviceSet(strType, devName, "");
                        _previousSelected = comboBox.SelectedIndex;
                        return;

                    }
                    if (!string.IsNullOrEmpty(devName))
                    {
                        MPDevice.DeviceSet(strType, devName, "");
                    }
                    if (strType == "video")
                    {
                        _previousSelected = comboBox.SelectedIndex;
                    }
                }
                catch
                {
                    // Only the video combo is rolled back on failure; other combos keep the
                    // selection that could not be applied.
                    if (strType == "video")
                    {
                        comboBox.SelectedIndex = _previousSelected;
                    }
                }
                if (strType == "video::line-in")
                {
                    try
                    {
                        var devName = (string) comboBox.SelectedItem;

                        if (!string.IsNullOrEmpty(devName))
                        {
                            MPDevice.DeviceSet(strType, devName, "");
                        }
                    }
                    catch (Exception){}
                }
                // Non-video combos stop here. A video change refills the external audio, LTC,
                // line-in and format lists because each of them is read from the newly set input.
                if (strType != "video")
                {
                    return;
                }

                FillCombo("ext_audio", comboBoxAudio);
                FillLTCSources();
                FillCombo(strType + "::line-in", comboBoxVL);
                FillComboFomat(strType, comboBoxVF);
            }

        }

        /// <summary>
        /// Offers Input when the selected name is in MainWindow.InputDevicesList and Output when it
        /// is in MainWindow.OutpuRenderersList, so a device in both gets both choices. It
        /// preselects Output when isRenderer is set and Input otherwise; IndexOf returning -1 falls
        /// back to the first item. The handler is detached throughout so that preselection does not
        /// apply a device.
        /// </summary>
        private void FillDevTypeBox()
        {
            DevTypeBox.SelectionChanged -= DevTypeBox_SelectionChanged;
            DevTypeBox.Items.Clear();
            if (MainWindow.InputDevicesList.Contains((string) comboBoxVideo.SelectedItem))
            {
               
                    DevTypeBox.Items.Add(Properties.Resources.Input);
                    // DevTypeGrid is hidden for the playlist-only entry and is only changed when
                    // the Input choice is offered.
                    DevTypeGrid.Visibility = (string) comboBoxVideo.SelectedItem ==Properties.Resources.PlaylistOnlyMode? Visibility.Collapsed : Visibility.Visible;
               
            }
            if (MainWindow.OutpuRenderersList.Contains((string) comboBoxVideo.SelectedItem))
            {
                DevTypeBox.Items.Add(Properties.Resources.Output);
            }
            try
            {
                
            
                if (isRenderer)
                {
                    try
                    {
                        DevTypeBox.SelectedIndex = DevTypeBox.Items.IndexOf(Properties.Resources.Output);
                        if (DevTypeBox.SelectedIndex < 0)
                        {
                            DevTypeBox.SelectedIndex = 0;
                        }
                    }
                    catch (Exception)
                    {
                        DevTypeBox.SelectedIndex = 0;
                    }
                }
                else
                {
                    try
                    {
                        DevTypeBox.SelectedIndex = DevTypeBox.Items.IndexOf(Properties.Resources.Input);
                        if (DevTypeBox.SelectedIndex < 0)
                        {
                            DevTypeBox.SelectedIndex = 0;
                        }
                    }
                    catch (Exception)
                    {
                        DevTypeBox.SelectedIndex = 0;
                    }

                }
            }
            catch (Exception)
            {
                try
                {
                    DevTypeBox.SelectedIndex = 0;
                }
                catch (Exception)
                {
                }
            }
            DevTypeBox.SelectionChanged += DevTypeBox_SelectionChanged;
        }

        /// <summary>
        /// Applies the user's switch between Input and Output for the device already selected in
        /// comboBoxVideo. Output sets only the renderer device, then records the index as the
        /// rollback target. Input follows the same steps as the input branch of
        /// ComboBoxAvSelectedIndexChanged, then refills the dependent lists; this refill also runs
        /// after a caught failure.
        /// </summary>
        private void DevTypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DevTypeBox.SelectedItem.ToString() == Properties.Resources.Output)
            {
                try
                {
                    Renderer.DeviceSet("renderer", (string)comboBoxVideo.SelectedItem, "");
                    isRenderer = true;
                    AudioGroupBox.Visibility = Visibility.Collapsed;
                    _previousSelected = comboBoxVideo.SelectedIndex;
                }
                catch
                {
                    CustomMessage.Display(Properties.Resources.DeviceSetError, GetWindow(this));
                    comboBoxVideo.SelectedIndex = _previousSelected;
                }

            }
            if (DevTypeBox.SelectedItem.ToString() == Properties.Resources.Input)
            {

                AudioGroupBox.Visibility = Visibility.Visible;
                isRenderer = false;
                try
                {
                    var devName = (string) comboBoxVideo.SelectedItem;
                    if (devName == Properties.Resources.PlaylistOnlyMode)
                      {
                          devName = "<None>";
                          AudioGroupBox.Visibility = Visibility.Collapsed;
                          MPDevice.DeviceSet("video", devName, "");
                           _previousSelected = comboBoxVideo.SelectedIndex;
                          return;
                      }
                    if (!string.IsNullOrEmpty(devName))
                    {
                        MPDevice.DeviceSet("video", devName, "");
                    }
                    _previousSelected = comboBoxVideo.SelectedIndex;
                }
                catch
                {
                    comboBoxVideo.SelectedIndex = _previousSelected;
                }
                FillCombo("ext_audio", comboBoxAudio);
                FillLTCSources();
                FillCombo("video::line-in", comboBoxVL);
                FillComboFomat("video", comboBoxVF);
            }
        }

        /// <summary>
        /// Rebuilds LtcSourceBox: entry 0 is the don't-use-LTC label and stands in for ext_audio
        /// index 0, so every later position equals its ext_audio index. It then selects the stored
        /// "object::ltc.audio_device". Because the handler is reattached before that selection, the
        /// selection writes the LTC properties back. An empty stored value selects 0, and a name
        /// not in the list gives IndexOf -1 and no selection.
        /// </summary>
        private void FillLTCSources()
        {
            LtcSourceBox.SelectionChanged -= SetLTCTimecodeSource;
            LtcSourceBox.Items.Clear();
            LtcSourceBox.SelectionChanged += SetLTCTimecodeSource;

            int count;
            MPDevice.DeviceGetCount(0, "ext_audio", out count);

            LtcSourceBox.Items.Add(Properties.Resources.DontLTCTimecode);
            if (count > 1)
            {
                for (var i = 1; i < count; i++)
                {
                    string devTypeName, devTargetTypeName;
                    MPDevice.DeviceGetByIndex(0, "ext_audio", i, out devTypeName,
                                              out devTargetTypeName);
                    LtcSourceBox.Items.Add(devTypeName);
                }
            }

            string ltc;
            MPDevice.PropsGet("object::ltc.audio_device", out ltc);
            if (string.IsNullOrEmpty(ltc))
            {
                LtcSourceBox.SelectedIndex = 0;
                return;
            }
            try
            {
                LtcSourceBox.SelectedIndex = ltc != "" ? LtcSourceBox.Items.IndexOf(ltc) : 0;
            }
            catch (Exception)
            {
                LtcSourceBox.SelectedIndex = 0;
            }


        }

        /// <summary>
        /// Applies the format at the selected index. If the device rejects it, the combo reverts to
        /// the device's current format index, or 0 if that index is negative, and that change
        /// re-enters this handler.
        /// </summary>
        private void ComboBoxAvfSelectedIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox) sender;
            var strType = (string) comboBox.Tag;
            if (strType == "video")
            {
                M_VID_PROPS videoFormat;
                string videoStr;
                ((IMFormat)MPDevice).FormatVideoGetByIndex(eMFormatType.eMFT_Input, comboBox.SelectedIndex,
                                               out videoFormat,
                                               out videoStr);
                try
                {
                    ((IMFormat)MPDevice).FormatVideoSet(eMFormatType.eMFT_Input, ref videoFormat);
                }
                catch (Exception)
                {
                    CustomMessage.Display(Properties.Resources.DeviceSetError, GetWindow(this));
                    int current;
                    ((IMFormat)MPDevice).FormatVideoGet(eMFormatType.eMFT_Input, out videoFormat, out current, out videoStr);
                    comboBox.SelectedIndex = current > 0 ? current : 0;
                }
            }
        }

       
        /// <summary>
        /// Opens MPLATFORMLib's "stream" property page for the video device; errors are ignored.
        /// </summary>
        private void buttonVF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MPDevice.DeviceShowProps("video", "stream", 0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as buttonVF_Click but for the "device" property page.
        /// </summary>
        private void buttonV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MPDevice.DeviceShowProps("video", "device", 0);
            }
            catch
            {
            }
        }

        private void buttonInit_Click(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Places the window 45 px right of and 60 px below its owner, then pulls it back inside
        /// the virtual screen. Example: owner Left 1900, Width 500, VirtualScreenWidth 1920 gives
        /// Left 1945; 1945+500 ≥ 1920, so Left becomes 1420. A window lying wholly left of or above
        /// the virtual screen moves to 0.
        /// </summary>
        private void DeviceSelectorLoaded(object sender, RoutedEventArgs e)
        {
            Left = Owner.Left + 45;
            Top = Owner.Top + 60;
            if (Left <= SystemParameters.VirtualScreenLeft - Width)
            {
                Left = 0;
            }
            if (Top <= SystemParameters.VirtualScreenTop - Height)
            {
                Top = 0;
            }
            if (Left + Width >= SystemParameters.VirtualScreenWidth)
            {
                Left = SystemParameters.VirtualScreenWidth - Width;
            }
            if (Top + Height >= SystemParameters.VirtualScreenHeight)
            {
                Top = SystemParameters.VirtualScreenHeight - Height;
            }
            audioFormat = new M_AUD_PROPS
                    {
                        nChannels = 16,
                        nTrackSplitBits = 0,
                        nBitsPerSample = 16,
                        nSamplesPerSec = 48000
                    };
            
        }

        /// <summary>
        /// Applies the fixed audio format, then sets the external audio device named at the combo's
        /// index. Index 0 clears and disables the channel-pair list. Any other index fills it
        /// through FillChannels, which also writes the insert channels. The channel labels are
        /// redrawn either way.
        /// </summary>
        private void SetExtAudioDevice(object sender, SelectionChangedEventArgs e)
        {
            audioFormat =  new M_AUD_PROPS
                    {
                        nChannels = 16,
                        nTrackSplitBits = 0,
                        nBitsPerSample = 16,
                        nSamplesPerSec = 48000
                    };
            try
            {


                MPDevice.FormatAudioSet(eMFormatType.eMFT_Input, ref audioFormat);
                
            }
            catch (Exception){}
            try
            {
                string devTypeName, devTargetTypeName;
                // The name is fetched again by index rather than read from the combo, which works
                // because FillCombo adds items in enumeration order.
                MPDevice.DeviceGetByIndex(0, "ext_audio", comboBoxAudio.SelectedIndex, out devTypeName,
                                          out devTargetTypeName);
                MPDevice.DeviceSet("ext_audio", devTypeName, string.Empty);
                if (comboBoxAudio.SelectedIndex > 0)
                {
                    FillChannels();
                }
                else
                {
                    ChannelsListBox.IsEnabled = false;
                    ChannelsListBox.SelectionChanged -= SetInsertChannels;
                    ChannelsListBox.Items.Clear();
                    ChannelsListBox.SelectionChanged += SetInsertChannels;
                }
                try
                {
                    RedrawAudioMap();
                }
                catch (Exception){}
            }
            catch
            {
                CustomMessage.Display(Properties.Resources.DeviceSetError, GetWindow(this));
                try
                {
                    // After an error is reported, the selection resets to entry 0; if it was not
                    // already 0, this raises this handler again.
                    comboBoxAudio.SelectedIndex = 0;
                }
                catch (Exception)
                {
                }
            }
          
        }

        /// <summary>
        /// Offers eight stereo pairs, 0–1 through 14–15, covering the 16 channels of audioFormat.
        /// Tags use the comma form that matches the toggle Tags and the stored property; Content
        /// uses an en dash. It selects the pair stored in "object::ext_audio.insert_to_channels",
        /// falls back to the first pair when nothing matches, and then calls SetInsertChannels
        /// directly.
        /// </summary>
        private void FillChannels()
        {
            ChannelsListBox.IsEnabled = true;
            ChannelsListBox.SelectionChanged -= SetInsertChannels;
            ChannelsListBox.Items.Clear();
            var item = new ComboBoxItem{Tag = "0,1", Content = "0–1"};
            ChannelsListBox.Items.Add(item);
            item = new ComboBoxItem { Tag = "2,3", Content = "2–3" };
            ChannelsListBox.Items.Add(item);
            item = new ComboBoxItem {Tag = "4,5", Content = "4–5"};
            ChannelsListBox.Items.Add(item);
            item = new ComboBoxItem {Tag = "6,7", Content = "6–7"};
            ChannelsListBox.Items.Add(item);
            item = new ComboBoxItem {Tag = "8,9", Content = "8–9"};
            ChannelsListBox.Items.Add(item);
            item = new ComboBoxItem {Tag = "10,11", Content = "10–11"};
            ChannelsListBox.Items.Add(item);
            item = new ComboBoxItem {Tag = "12,13", Content = "12–13"};
            ChannelsListBox.Items.Add(item);
            item = new ComboBoxItem {Tag = "14,15", Content = "14–15"};
            ChannelsListBox.Items.Add(item);
            ChannelsListBox.SelectionChanged += SetInsertChannels;
            string props;
            MPDevice.PropsGet("object::ext_audio.insert_to_channels", out props);
            // The stored value is wrapped in an item only so that its Tag can be compared with
            // each list entry.
            item = new ComboBoxItem {Tag = props, Content = props.Replace(",", "–")};
            foreach (ComboBoxItem channelItem in ChannelsListBox.Items.Cast<Object>().Where(channelItem => ((ComboBoxItem) channelItem).Tag.ToString() == item.Tag.ToString()))
            {
                ChannelsListBox.SelectedItem = channelItem;
                break;
            }
            if (ChannelsListBox.SelectedIndex < 0)
            {
                ChannelsListBox.SelectedIndex = 0;
            }
            SetInsertChannels(null, null);
        }

        /// <summary>
        /// Stores the chosen pair as the external insert channels and redraws the labels. It then
        /// rewrites "object::audio_channels" from the checked toggles: checked "0,1" and "4,5" give
        /// "0,1,4,5," from GetAudioChannelsMap, the trailing comma is cut to "0,1,4,5", and no
        /// checked toggles give "-1".
        /// </summary>
        private void SetInsertChannels(object sender, SelectionChangedEventArgs e)
        {
            string insertChannels = ((ComboBoxItem) ChannelsListBox.SelectedItem).Tag.ToString();
            MPDevice.PropsSet("object::ext_audio.insert_to_channels", insertChannels);

            RedrawAudioMap();
            try
            {
                string channels = GetAudioChannelsMap();
                channels = channels == string.Empty ? "-1" : channels.Substring(0, channels.LastIndexOf(","));
                MPDevice.PropsSet("object::audio_channels", channels );
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Concatenates the Tag and a comma of each checked ToggleButton in child order, for
        /// example "0,1,4,5,". An indeterminate (null) state counts as unchecked, and none checked
        /// returns an empty string.
        /// </summary>
        private string GetAudioChannelsMap()
        {
            return AudioMapGrid.Children.OfType<System.Windows.Controls.Primitives.ToggleButton>()
                       .Where(button => button.IsChecked.GetValueOrDefault()
                                        &&
                                        button.IsChecked.HasValue)
                       .Aggregate("", (current, button) => current + (button.Tag + ","));
        }

        /// <summary>
        /// Rebuilds each toggle's label as a heading line over its pair, with the comma shown as an
        /// en dash ("4,5" → "4–5"). The pair that equals the selected insert channels is headed [
        /// EXTERNAL ]; all others, and every pair when comboBoxAudio is at index 0, are headed
        /// Embedded.
        /// </summary>
        private void RedrawAudioMap()
        {
            foreach (object obj in AudioMapGrid.Children)
            {
                
                var toggle =  obj as System.Windows.Controls.Primitives.ToggleButton;
                if (toggle != null)
                {
                    var txt = new TextBlock {TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap, FontSize = 12};
                    if (comboBoxAudio.SelectedIndex != 0)
                    {
                        // This cast needs a selected ComboBoxItem whenever an external device is
                        // chosen; callers wrap this method in try blocks.
                        var externalChannels = ((ComboBoxItem) ChannelsListBox.SelectedItem).Tag.ToString();
                        if (toggle.Tag.ToString() == externalChannels)
                        {
                            txt.Inlines.Add(new Run("[ " + Properties.Resources.External.ToUpper() + " ]" + Environment.NewLine)
                            {
                                FontWeight = FontWeights.Normal,
                                Foreground = Brushes.Snow
                            });
                            txt.Inlines.Add(new Run(toggle.Tag.ToString().Replace(",", "–")));
                        }
                        else
                        {
                            txt.Inlines.Add(new Run( Properties.Resources.Embedded + Environment.NewLine)
                            {
                                FontWeight = FontWeights.Normal,
                                Foreground = Brushes.Snow
                            });
                            txt.Inlines.Add(new Run(toggle.Tag.ToString().Replace(",", "–")));
                        }
                    }
                    else
                    {
                        txt.Inlines.Add(new Run(Properties.Resources.Embedded + Environment.NewLine)
                        {
                            FontWeight = FontWeights.Normal,
                            Foreground = Brushes.Snow
                        });
                        txt.Inlines.Add(new Run(toggle.Tag.ToString().Replace(",", "–")));
                    }
                    toggle.Content = txt;
                }
            }
        }

        /// <summary>
        /// Writes the current toggle state to "object::audio_channels", using the same
        /// trailing-comma and "-1" rule as SetInsertChannels.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            string channels = GetAudioChannelsMap();
            channels = channels == string.Empty? "-1" :channels.Substring(0, channels.LastIndexOf(",", StringComparison.Ordinal));
            MPDevice.PropsSet("object::audio_channels", channels);
        }

        /// <summary>
        /// Entry 0 turns LTC off and leaves the stored audio device unchanged; any other entry
        /// turns LTC on and stores that device's name. A null selection, as left by an IndexOf of
        /// -1, writes nothing.
        /// </summary>
        private void SetLTCTimecodeSource(object sender, SelectionChangedEventArgs e)
        {
            if (LtcSourceBox.SelectedItem == null) return;
            if(LtcSourceBox.SelectedIndex == 0)
            {
                MPDevice.PropsSet("object::ltc.enabled", "false");
                return;
            }
            MPDevice.PropsSet("object::ltc.enabled", "true");
            string val = LtcSourceBox.SelectedIndex == 0 ? "" : LtcSourceBox.SelectedValue.ToString();
            MPDevice.PropsSet("object::ltc.audio_device", val);
        }

        /// <summary>
        /// When MainWindow._tabItems holds fewer than two items and OK was not pressed, closing
        /// asks for confirmation. OK lets the window close with CloseOnLastDevice set; any other
        /// answer cancels the close.
        /// </summary>
        private void DeviceSelector_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (MainWindow._tabItems.Count < 2 && !OkButtonPressed)
            {
                if (CustomMessage.Display(Properties.Resources.NoTabsMessage + Environment.NewLine + Properties.Resources.ClickOKMessage +
                                          Environment.NewLine + Properties.Resources.ClickCancelMessage + Environment.NewLine,
                                          "Direct Take", GetWindow(this))
                    == MessageBoxResult.OK)
                {
                    CloseOnLastDevice = true;
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Edit mode for an existing object: hides IsNewGrid and locks comboBoxVideo. A live object
        /// takes precedence over a renderer if both are passed. The live branch lists only the
        /// current video device, with "&lt;None&gt;" shown as playlist-only, and reloads the audio
        /// settings. The renderer branch detaches both video handlers so that showing the current
        /// renderer does not set it again, and reads that renderer on a worker thread.
        /// </summary>
        public void SetUpdatedDevice(MLiveClass live, MRendererClass renderer)
        {
            IsNewGrid.Visibility = Visibility.Collapsed;
            comboBoxVideo.IsEnabled = false;
            if (live != null)
            {
               isRendererUpdate = false;
                MPDevice = live;
                try
                {
                    string devType, devTargetType;
                    int nCurrent;

                    MPDevice.DeviceGet(@"video", out devType, out devTargetType, out nCurrent);
                    if (devType == "<None>")
                    {
                        devType = Properties.Resources.PlaylistOnlyMode;
                    }
                    comboBoxVideo.Tag = "video";
                    comboBoxVideo.Items.Add(devType);
                    comboBoxVideo.SelectedIndex = 0;
                }
                catch (Exception){}
                FillCombo("ext_audio", comboBoxAudio);
                try
                {
                    MakeAudioMap();
                    RedrawAudioMap();
                }
                catch
                {
                }

            }
            else if (renderer != null)
            {
                comboBoxVideo.SelectionChanged -= ComboBoxAvSelectedIndexChanged;
                AudioGroupBox.Visibility = Visibility.Collapsed;
                DevTypeBox.SelectionChanged -= DevTypeBox_SelectionChanged;
                isRendererUpdate = true;
                Renderer = renderer;
                var thread = new Thread(FillRendererBody) { Name = "FillRendererUpdate" };
                thread.Start();
              
            }
           
        }

        /// <summary>
        /// Reads the current renderer name on the worker thread, then adds it and the Output choice
        /// on the UI thread. Both are selected while the handlers that SetUpdatedDevice removed
        /// stay detached.
        /// </summary>
        void FillRendererBody()
        {
            string devTypeName;
            string devTargetTypeName;
            int 
                nCurrent;
            Renderer.DeviceGet(@"renderer", out devTypeName, out devTargetTypeName, out nCurrent);

            Dispatcher.Invoke(new Action(() =>
                {
                    comboBoxVideo.Items.Add(devTypeName);
                    comboBoxVideo.SelectedIndex = 0;
                    DevTypeBox.Items.Add(Properties.Resources.Output);
                    DevTypeBox.SelectedIndex = 0;
                }));

        }
    }
}
