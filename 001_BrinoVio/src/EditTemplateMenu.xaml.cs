/*
 * A modal window for editing a capture template string against a fresh MWriterClass instance.
 * SetControlledObject stores the template, creates the writer and calls FillWriter. FillWriter
 * lists the writer's formats and parses the template's captureFormat, videoCodec and audioCodec
 * header plus its plain, video:: and audio:: key='value' pairs. It then pushes those into the
 * writer through ConfigSet and the returned attribute sets. The selection and button handlers all
 * read and write that same writer, and after each change they refresh the Configuration text box
 * from it. OK joins the chosen names and that text into a new TemplateConfig and sets result to
 * true; Cancel leaves TemplateConfig as given.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using MPLATFORMLib;

namespace BrinoVio
{
    /// <summary>
    /// Interaction logic for EditTemplateMenu.xaml
    /// </summary>
    public partial class EditTemplateMenu : MetroWindow
    {
        /// <summary>
        /// Input template on entry; replaced by the rebuilt string only when OK is clicked.
        /// </summary>
        public string TemplateConfig;
        /// <summary>
        /// Null until SetControlledObject runs, so every handler below depends on that call coming
        /// first.
        /// </summary>
        private MWriterClass templateWriter;

        /// <summary>
        /// Number of formats the writer reported when the list was filled; the format handler
        /// ignores selections at or beyond it.
        /// </summary>
        private int _formatsCount;

        /// <summary>
        /// True after OK, false after Cancel; the caller reads it after the window closes to decide
        /// whether to take TemplateConfig.
        /// </summary>
        public bool result;

        public EditTemplateMenu()
        {
            InitializeComponent();
        }


        public void SetControlledObject(string config)
        {
            TemplateConfig = config;
            templateWriter = new MWriterClass();
            FillWriter();
        }

        private void FillWriter()
        {
            //CaptureFormat into combobox
            int count;
            // Format names come from the writer itself, so the combo box lists only formats this
            // writer reports.
            templateWriter.ConfigGetCount("format", out count);
            _formatsCount = count;
            
            CaptureFormat.Items.Clear();

            string name = null;
            for (int i = 0; i < count; i++)
            {
                templateWriter.ConfigGetByIndex("format", i, ref name);
                CaptureFormat.Items.Add(name);
            }
            
            // config template code into format config string

            string tTemplateConfigWithoutFormat = CaptureFormat.SelectedItem == null ? TemplateConfig : TemplateConfig.Replace(CaptureFormat.SelectedItem + MainWindow.MainSettings.Splitter, "");

            // Each match covers one prefixed pair, e.g. video::bitrate='5M', so prefixed settings
            // can be applied separately from top-level ones. When no format is selected, the full
            // template is searched.
            Regex videoReg = new Regex("video::(.+?)'(.+?)'"); //get all video configs
            MatchCollection matchesVideo = videoReg.Matches(tTemplateConfigWithoutFormat);


            Regex audioReg = new Regex("audio::(.+?)'(.+?)'"); //get all audio configs
            MatchCollection matchesAudio = audioReg.Matches(tTemplateConfigWithoutFormat);


            // Prefixed pairs are cut out before the header is searched, so the remaining text
            // holds only the header and top-level pairs; the match collections were taken earlier
            // and stay usable below.
            tTemplateConfigWithoutFormat = matchesAudio.Cast<Match>().Aggregate(
                tTemplateConfigWithoutFormat, (current, audioMatch) => current.Replace(audioMatch.Value, ""));

            tTemplateConfigWithoutFormat = matchesVideo.Cast<Match>().Aggregate(
                tTemplateConfigWithoutFormat, (current, videoMatch) => current.Replace(videoMatch.Value, ""));


            Regex formatReg = new Regex("captureFormat='(.+?)'");// take captureFormat
            Match formatMatch = formatReg.Match(tTemplateConfigWithoutFormat);
            // Substring(15) drops the text captureFormat=' and the Replace drops the closing
            // quote, e.g. captureFormat='HD' gives HD.
            string captureFormat = formatMatch.Success ? formatMatch.Value.Substring(15) : string.Empty;
            captureFormat = captureFormat.Replace("'", "");

            Regex videoCodecReg = new Regex("videoCodec='(.+?)'");// take videoCodec
            Match videoCodecMatch = videoCodecReg.Match(tTemplateConfigWithoutFormat);
            // Substring(12) drops videoCodec=' in the same way.
            string videoCodec = videoCodecMatch.Success ? videoCodecMatch.Value.Substring(12) : string.Empty;
            videoCodec = videoCodec.Replace("'", "");

            Regex audioCodecReg = new Regex("audioCodec='(.+?)'");// take audioCodec
            Match audioCodecMatch = audioCodecReg.Match(tTemplateConfigWithoutFormat);
            string audioCodec = audioCodecMatch.Success ? audioCodecMatch.Value.Substring(12) : string.Empty;
            audioCodec = audioCodec.Replace("'", "");

            // All three header values are required; if one is missing the user is told and the
            // writer keeps its default state.
            if (string.IsNullOrEmpty(captureFormat) || string.IsNullOrEmpty(videoCodec) || string.IsNullOrEmpty(audioCodec))
            {
                CustomMessage.Display("Template is corrupted", Window.GetWindow(this));
                return;
            }

            
            IMAttributes attributes = null;

            // The returned attributes belong to the chosen format and receive the top-level pairs
            // below.
            templateWriter.ConfigSet("format", captureFormat, out attributes);
            // The header is removed only when it appears in exactly this order with single spaces
            // and a trailing space; the rest is then trimmed.
            tTemplateConfigWithoutFormat = tTemplateConfigWithoutFormat.Replace("captureFormat='" + captureFormat + "' videoCodec='" + videoCodec
                                                                          + "' audioCodec='" + audioCodec + "' ", "").Trim();

            if (tTemplateConfigWithoutFormat.Length > 0)
            {
                string[] cfgsParams = tTemplateConfigWithoutFormat.Split(' ');
                foreach (string param in cfgsParams)
                {
                    // Any leftover entry containing format is skipped so the header keys are never
                    // set as attributes.
                    if (param.Contains("format")) continue;
                    // Value starts two characters past the equals sign to skip the opening quote,
                    // and the next steps drop the closing quote, e.g. rate='25' gives key rate and
                    // value 25.
                    string val = param.Substring(param.IndexOf("=", StringComparison.Ordinal) + 2);
                    string key = param.Substring(0, param.IndexOf("=", StringComparison.Ordinal));
                    val = val.Substring(0, val.Length - 1);

                    if (attributes != null)
                        attributes.AttributesStringSet(key, val);
                }
            }

            //video codec attributes set  
            try
            {
                // The header's video codec name is tried first; if the writer rejects it, the
                // value of a video::codec entry is used instead.
                templateWriter.ConfigSet("format::video", videoCodec, out attributes);
            }
            catch (Exception)
            {

                try
                {
                foreach (Match matchVideoCodec in matchesVideo)
                {
                    // Only the first video::codec entry is applied; if none exists, the loop ends
                    // without a message.
                    if (matchVideoCodec.Value.Contains("video::codec"))
                    {
                            string videoCodecValue = matchVideoCodec.Value.Substring(matchVideoCodec.Value.IndexOf("=", StringComparison.Ordinal) + 2);
                            videoCodecValue = videoCodecValue.Substring(0, videoCodecValue.Length - 1);

                            templateWriter.ConfigSet("format::video", videoCodecValue, out attributes);
                            break;
                        }

                    }
                }
                catch (Exception)
                {
                    CustomMessage.Display("Template is corrupted", Window.GetWindow(this));
                    return;
                }
            }

            // Every other video:: pair goes to the attribute set from the latest ConfigSet. The
            // key keeps its video:: prefix.
            foreach (Match match in matchesVideo)
            {
                if (!match.Value.Contains("video::codec"))
                {
                    string val = match.Value.Substring(match.Value.IndexOf("=", StringComparison.Ordinal) + 2);
                    string key = match.Value.Substring(0, match.Value.IndexOf("=", StringComparison.Ordinal));
                    val = val.Substring(0, val.Length - 1);

                    if (attributes == null) continue;
                    attributes.AttributesStringSet(key, val);
                }
            }
            //audio codec attributes set

            try
            {
                // Same fallback as for video: the header name first, then the first audio::codec
                // entry.
                templateWriter.ConfigSet("format::audio", audioCodec, out attributes);
            }
            catch
            {

                try
                {
                    foreach (Match matchAudioCodec in matchesAudio)
                    {
                        if (matchAudioCodec.Value.Contains("audio::codec"))
                        {
                            string audioCodecValue = matchAudioCodec.Value.Substring(matchAudioCodec.Value.IndexOf("=", StringComparison.Ordinal) + 2);
                            audioCodecValue = audioCodecValue.Substring(0, audioCodecValue.Length - 1);

                            templateWriter.ConfigSet("format::audio", audioCodecValue, out attributes);
                            break;
                        }

                    }
                }
                catch (Exception)
                {
                    CustomMessage.Display("Template is corrupted", Window.GetWindow(this));
                    return;
                }
            }


            // Remaining audio:: pairs are applied to the audio codec's attributes with the prefix
            // kept in the key.
            foreach (Match match in matchesAudio)
            {
                if (!match.Value.Contains("audio::codec"))
                {
                    string val = match.Value.Substring(match.Value.IndexOf("=", StringComparison.Ordinal) + 2);
                    string key = match.Value.Substring(0, match.Value.IndexOf("=", StringComparison.Ordinal));
                    val = val.Substring(0, val.Length - 1);

                    if (attributes == null) continue;
                    attributes.AttributesStringSet(key, val);
                }
            }


            //CaptureFormat set active value
            string captureFormatCurrentItem;
            IMAttributes attributesCurrentItem = null;
            // The writer is asked which format it now holds, since the combo box has no selection
            // yet.
            templateWriter.ConfigGet("format", out captureFormatCurrentItem, out attributesCurrentItem);

            // The search leaves index on the last item when nothing matches, e.g. items A, B, C
            // and current Z give index 2. That is why the match is checked again below.
            int index = -1;
            if (CaptureFormat.Items.Count > 0 && captureFormatCurrentItem != null)
            {
                foreach (string item in CaptureFormat.Items)
                {
                    index++;
                    if (item == captureFormatCurrentItem)
                    {
                        break;
                    }
                }
            }

            if (index >= 0 && (string)CaptureFormat.Items[index] == captureFormatCurrentItem)
            {
                    CaptureFormat.SelectedIndex = index;
            }
            else
            {
                try
                {
                    
                    // Without a match the fourth entry is chosen, falling back to the first if
                    // that assignment throws.
                    CaptureFormat.SelectedIndex = 3;
                }
                catch (Exception)
                {
                    CaptureFormat.SelectedIndex = 0;
                }
            }
        }

        private void CaptureFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The writer's format is changed only for a selected index inside the list read from
            // the writer.
            if (CaptureFormat.SelectedItem != null && CaptureFormat.SelectedIndex < _formatsCount)
            {
                IMAttributes formatAttributes;
                templateWriter.ConfigSet("format", CaptureFormat.SelectedItem.ToString(), out formatAttributes);
            }


            UpdateCaptureConfiguration();

            //Video codecs 
            
            int count;
            templateWriter.ConfigGetCount("format::video", out count);

            // The handler is detached around Clear so that emptying the list does not run it while
            // no item is selected.
            VideoCodec.SelectionChanged -= VideoCodec_SelectionChanged;
            VideoCodec.Items.Clear();
            VideoCodec.SelectionChanged += VideoCodec_SelectionChanged;

            string name = null;
            for (int i = 0; i < count; i++)
            {
                // Video entries are ComboBoxItem objects carrying the name in Tag, while audio
                // entries below are plain strings. The two handlers read their selection
                // differently for this reason.
                ComboBoxItem cbx = new ComboBoxItem();
                templateWriter.ConfigGetByIndex("format::video", i, ref name);
                cbx.Tag = name;
                cbx.Content = name;
                VideoCodec.Items.Add(cbx);
            }

            //VideoCodec set active value
            string videoCodec;
            IMAttributes attributes;
            templateWriter.ConfigGet("format::video", out videoCodec, out attributes);

            int index = -1;
            if (VideoCodec.Items.Count > 0 && videoCodec != null)
            {
                foreach (ComboBoxItem item in VideoCodec.Items)
                {
                    index++;
                    if (item.Tag.ToString() == videoCodec)
                    {
                        break;
                    }
                }
            }

            // Same search as for the format; with no exact match the first codec is selected,
            // which triggers its handler and a ConfigSet.
            VideoCodec.SelectedIndex = index >= 0 && ((ComboBoxItem)VideoCodec.Items[index]).Tag.ToString() == videoCodec ? index : 0;

            //Audio codecs 
            
            templateWriter.ConfigGetCount("format::audio", out count);

            AudioCodec.SelectionChanged -= AudioCodec_SelectionChanged;
            AudioCodec.Items.Clear();
            AudioCodec.SelectionChanged += AudioCodec_SelectionChanged;

            string audioCodecName = null;
            for (int i = 0; i < count; i++)
            {
                templateWriter.ConfigGetByIndex("format::audio", i, ref audioCodecName);
                AudioCodec.Items.Add(audioCodecName);
            }

            //AudioCodec set active value
            string audioCodec;
            templateWriter.ConfigGet("format::audio", out audioCodec, out attributes);

            index = -1;
            // Unlike the video search, an empty audio codec name also skips the search and falls
            // back to the first entry.
            if (AudioCodec.Items.Count > 0 && !string.IsNullOrEmpty(audioCodec))
            {
                foreach (string item in AudioCodec.Items)
                {
                    index++;
                    if (item == audioCodec)
                    {
                        break;
                    }
                }
            }

            AudioCodec.SelectedIndex = index >= 0 && (string)AudioCodec.Items[index] == audioCodec ? index : 0;
        }

        private void VideoCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IMAttributes attributes;
            // The Tag holds the codec name set when the list was filled.
            templateWriter.ConfigSet("format::video", ((ComboBoxItem)VideoCodec.SelectedItem).Tag.ToString(), out attributes);

            // The text box is refreshed after each codec change so it reflects the writer's new
            // state.
            UpdateCaptureConfiguration();
        }

        private void AudioCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IMAttributes attributes;
            templateWriter.ConfigSet("format::audio", AudioCodec.SelectedItem.ToString(), out attributes);

            UpdateCaptureConfiguration();
        }

        private void VideoCodecConfig_Click(object sender, RoutedEventArgs e)
        {
            IMAttributes attributes;
     
            string videoCodec;
            // Current codec name and its live attribute set are read from the writer and handed to
            // a modal AttributesWindow.
            templateWriter.ConfigGet("format::video", out videoCodec, out attributes);

            AttributesWindow attributesWindow = new AttributesWindow { Owner = Window.GetWindow(this), Title = videoCodec};
            attributesWindow.SetControlledObject(attributes, videoCodec);
            attributesWindow.ShowDialog();

            // Refreshed after the dialog closes because the dialog may have changed the
            // attributes.
            UpdateCaptureConfiguration();

        }

        private void AudioCodecConfig_Click(object sender, RoutedEventArgs e)
        {
            IMAttributes attributes;

            string audioCodec;
            // Same modal editing flow as for the video codec, applied to the audio codec's
            // attributes.
            templateWriter.ConfigGet("format::audio", out audioCodec, out attributes);

            AttributesWindow attributesWindow = new AttributesWindow { Owner = Window.GetWindow(this), Title = audioCodec };
            attributesWindow.SetControlledObject(attributes, audioCodec);
            attributesWindow.ShowDialog();

            UpdateCaptureConfiguration();
        }

        private void CaptureFOrmatConfig_Click(object sender, RoutedEventArgs e)
        {
            IMAttributes attributes;

            string captureFormat;
            // Same modal editing flow, applied to the capture format's own attributes.
            templateWriter.ConfigGet("format", out captureFormat, out attributes);

            AttributesWindow attributesWindow = new AttributesWindow { Owner = Window.GetWindow(this), Title = captureFormat };
            attributesWindow.SetControlledObject(attributes, captureFormat);
            attributesWindow.ShowDialog();

            UpdateCaptureConfiguration();
        }

        private void UpdateCaptureConfiguration()
        {
            string config;
            // The writer's full configuration string is shown in Configuration, whose text OK
            // appends to the new template.
            templateWriter.ConfigGetAll(1, out config);
            Configuration.Text =  config;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // The header is rebuilt in the captureFormat, videoCodec, audioCodec key='value' form
            // that FillWriter searches for, followed by the displayed configuration.
            TemplateConfig = "captureFormat='" + CaptureFormat.SelectedValue + "' videoCodec='" + VideoCodec.SelectedValue +
                             "' audioCodec='" + AudioCodec.SelectedValue + "' " + Configuration.Text;
            result = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // TemplateConfig is left as it was passed in.
            result = false;
            Close();
        }
    }
}
