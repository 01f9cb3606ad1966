/*
 * Drives one MWriterClass recording from a source object, and also an optional mode with several
 * writers. SetControlledObject attaches the writer and fills the format list. Choosing a format
 * rebuilds the video and audio codec lists and the configuration text, and the start, scheduled
 * start, scheduled stop and stop handlers pass that text to the writer. A 500 ms status timer
 * polls the writer's state and statistics, repaints the start button and notices when a capture
 * has stopped. Created and finished files go into a captured-items list shared with the caller,
 * and worker threads then run the configured move or copy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using MPLATFORMLib;
using System.Runtime.InteropServices;
using System.Windows.Threading;


namespace BrinoVio
{
	/// <summary>
	/// Interaction logic for CaptureControl.xaml
	/// </summary>
	public partial class CaptureControl
	{
		#region Events

		#region Captured

		/// <summary>
		/// Raised when the writer reports a "disk-full" event; it bubbles up from this control so a
		/// parent can react.
		/// </summary>
		public static readonly RoutedEvent DiskFullCaptureEvent =
			EventManager.RegisterRoutedEvent("DiskFullCapture",
				RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (CaptureControl));

		public event RoutedEventHandler DiskFullCapture
		{
			add { AddHandler(DiskFullCaptureEvent, value); }
			remove { RemoveHandler(DiskFullCaptureEvent, value); }
		}

		#endregion Captured

		#region Start Capture

		/// <summary>
		/// Raised at the very start of a single or multi-writer start, before any destination
		/// check, so listeners hear it even when the start is then refused.
		/// </summary>
		public static readonly RoutedEvent StartCaptureControlEvent =
			EventManager.RegisterRoutedEvent("StartCaptureControl",
				RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CaptureControl));

		public event RoutedEventHandler StartCaptureControl
		{
			add { AddHandler(StartCaptureControlEvent, value); }
			remove { RemoveHandler(StartCaptureControlEvent, value); }
		}

		#endregion Start Capture

		#region UpdateColor

		/// <summary>
		/// Raised on each status tick with the start button's current fill brush as the event
		/// source, so a listener can colour a tab to match the writer state.
		/// </summary>
		public static readonly RoutedEvent UpdateTabColorEvent =
			EventManager.RegisterRoutedEvent("UpdateTabColor", RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(Brush));

		public event RoutedEventHandler UpdateTabColor
		{
			add { this.AddHandler(CaptureControl.UpdateTabColorEvent, value); }
			remove { this.RemoveHandler(CaptureControl.UpdateTabColorEvent, value); }
		}

		#endregion UpdateColor

		#region Update Template

		/// <summary>
		/// Raised after the templates editor reports its changes applied; the args are
		/// TemplateItem.PlaylistItemEventArgs carrying the clicked sender.
		/// </summary>
		public static readonly RoutedEvent UpdateTemplateEvent =
			EventManager.RegisterRoutedEvent("UpdateTemplate",
				RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TemplateItem));

		public event RoutedEventHandler UpdateTemplate
		{
			add { AddHandler(UpdateTemplateEvent, value); }
			remove { RemoveHandler(UpdateTemplateEvent, value); }
		}

		#endregion Update Template

		#endregion Events

		#region Variables

		/// <summary>
		/// The single writer this control configures and starts; null until SetControlledObject is
		/// given one.
		/// </summary>
		MWriterClass _mainWriter;
		/// <summary>
		/// Source object handed to ObjectStart; it is also cast to IMProps for the fast-transcoding
		/// properties and to IMObject when all extra writers are closed.
		/// </summary>
		private object _mainObject;
		/// <summary>
		/// When true the format list holds only network-style formats, and a template must resolve
		/// to a format whose network attribute is non-zero.
		/// </summary>
		public bool PlaylistOnly = false;
		/// <summary>
		/// Number of writer formats at the top of CaptureFormat; any selected index at or above it
		/// is treated as a saved template.
		/// </summary>
		private int _formatsCount;
		private DispatcherTimer multiTimer;
		/// <summary>
		/// Synchronizer shared by the extra writers of the multi-capturing mode; separate from
		/// _synchronizer, which AddSync attaches to the main writer.
		/// </summary>
		private MSyncClass synchronizer;
		/// <summary>
		/// True only while FillWriter falls back to the default format index, so the
		/// SelectionChanged handler that runs during that assignment picks codec index 1 instead of
		/// the writer's current codec.
		/// </summary>
		private bool IsDefaultFormat = false;

	    /// <summary>
	    /// Captured-file list shown elsewhere; SetControlledObject replaces it with the caller's
	    /// collection, and entries are matched by FullPath so that a new entry replaces an old one
	    /// for the same file.
	    /// </summary>
	    private ObservableCollection<GeneralControl.CapturedItems> _capturedList = new ObservableCollection<GeneralControl.CapturedItems>();

		/// <summary>
		/// Set when this control starts the writer or first sees it running; the status tick uses
		/// it to notice that a running capture has stopped.
		/// </summary>
		private bool isStarted = false;
		/// <summary>
		/// Task handles filled by SchedulerCommandAdd for the scheduled start and stop commands.
		/// </summary>
		private MItem _pStartTask = null;
		private MItem _pStopTask = null;
		/// <summary>
		/// Computed times of the scheduled stop and start; the stop base time is never earlier than
		/// a scheduled start.
		/// </summary>
		private DateTime _dtStop = new DateTime();
		private DateTime _dtStart = new DateTime();

	    /// <summary>
	    /// Polls writer state and statistics every 500 ms while a capture is active or scheduled;
	    /// its Tick handler is attached in SetControlledObject.
	    /// </summary>
	    private readonly DispatcherTimer _writerStatusTimer = new DispatcherTimer();

		MSyncClass _synchronizer;

		/// <summary>
		/// Recently used destinations shown in the DestinationPath drop-down; a path is added only
		/// if not already present, and the oldest is dropped first when more than 10 are held.
		/// </summary>
		ObservableCollection<string> history = new ObservableCollection<string>();

		private bool toCheckProtect = true;

		#endregion Variables

		public CaptureControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Binds the control to a source and writer. The old writer's event handler and the timer
		/// handler are detached first, so repeated calls do not stack handlers. If the new writer
		/// is null the method stops there, leaving the control unbound but with _mainObject
		/// replaced. Otherwise it takes over the captured list and the mode, reattaches the
		/// handlers and fills the format list in the way that fits the mode.
		/// </summary>
		public void SetControlledObject(object source, MWriterClass writer, ObservableCollection<GeneralControl.CapturedItems> capturedList, bool playlistOnly)
		{
			if (_mainWriter != null)
				_mainWriter.OnEvent -= MainWriter_OnEvent;
			_writerStatusTimer.Tick -= writerStatusTimer_Tick;
			_mainObject = source;
			_mainWriter = writer;
			if (_mainWriter == null)
				return;

			_capturedList = capturedList;
			PlaylistOnly = playlistOnly;
			DestinationPath.ItemsSource = history;
			_mainWriter.OnEvent += MainWriter_OnEvent;
			_writerStatusTimer.Interval = TimeSpan.FromMilliseconds(500);
			_writerStatusTimer.Tick += writerStatusTimer_Tick;
			LiveFormats.SetControlledObject(source);
			if (PlaylistOnly)
				FillWriterPlaylist();
			else
				FillWriter();
		}

		#region Writer

		/// <summary>
		/// Fills CaptureFormat for playlist-only mode. Only writer formats whose names contain
		/// RTMP, RTSP, IIS, UDP or Windows Media are listed, and _formatsCount becomes that
		/// filtered count, so template indices start right after them. The writer's current format
		/// is selected if it is listed, otherwise the first item, and the saved template names are
		/// appended.
		/// </summary>
		private void FillWriterPlaylist()
		{
			List<string> templates = MainWindow.MainSettings.Templates;
			int nCount;
			_mainWriter.ConfigGetCount("format", out nCount);
			_formatsCount = nCount;
			CaptureFormat.Items.Clear();
			string format = null;
			for (int i = 0; i < nCount; i++)
			{
				_mainWriter.ConfigGetByIndex("format", i, ref format);
			    if (format.Contains("RTMP") || format.Contains("RTSP") || format.Contains("IIS") || format.Contains("UDP") ||
			        format.Contains("Windows Media"))
			    {
			       CaptureFormat.Items.Add(format);   
			    }
			}
			_formatsCount = CaptureFormat.Items.Count;

			string configFormat;
			IMAttributes attr;
			_mainWriter.ConfigGet("format", out configFormat, out attr);
			int selectedIndex = -1;
			if (CaptureFormat.Items.Count > 0 && configFormat != null)
			{
				foreach (string item in CaptureFormat.Items)
				{
					selectedIndex++;
					if (item == configFormat)
						break;
				}
			}
			if (selectedIndex > 0 && (string)CaptureFormat.Items[selectedIndex] == configFormat)
			{
				try
				{
					CaptureFormat.SelectedIndex = selectedIndex;
				}
				catch (Exception)
				{
					CaptureFormat.SelectedIndex = 0;
				}
			}
			else
			{
				CaptureFormat.SelectedIndex = 0;
			}

			foreach (string s in templates)
			{
				if (s != "")
				{
					// A template is stored as its name, the Splitter, then its settings; only the
					// part before the first Splitter is shown. For "News" + Splitter +
					// "captureFormat='MP4' ..." the list gets "News".
					string temp = s.Substring(0, s.IndexOf(MainWindow.MainSettings.Splitter, StringComparison.Ordinal));
					CaptureFormat.Items.Add(temp);
				}
			}
			if (CaptureFormat.SelectedIndex < 0)
				CaptureFormat.SelectedIndex = 0;
		}

		/// <summary>
		/// Public entry for a full stop, with the same cleanup as the Stop button.
		/// </summary>
		public void Stop()
		{
			CaptureStop_Click(null, null);
		}

	    /// <summary>
	    /// Handles writer notifications. "disk-full" is raised again as DiskFullCapture. Of the
	    /// other events only "file-close-info" is processed: the file path and video duration come
	    /// from the quoted file='...' and video_time='...' fields of bsEventParam, and the file is
	    /// listed in _capturedList. The move or copy step then runs on a new thread, whether or not
	    /// the file was listed.
	    /// </summary>
	    void MainWriter_OnEvent(string bsChannelId, string bsEventName, string bsEventParam, object pEventObject)
	    {
	        if (bsEventName == "disk-full")
	        {
	            RaiseEvent(new RoutedEventArgs(DiskFullCaptureEvent));
	        }
	        if (bsEventName != "file-close-info")
	            return;

	        // The lazy match stops at the first closing quote. For file='D:\rec\a.mp4'
	        // video_time='12.5' the path is D:\rec\a.mp4 and the duration text is 12.5, which is
	        // read with the invariant culture so the dot is the decimal sign.
	        Regex regexPath = new Regex("file='(.+?)'");
	        string pathToFile = regexPath.Match(bsEventParam).Value.Replace("file='", "").Replace("'", "");

	        Regex regexDur = new Regex("video_time='(.+?)'");
	        string durationString = regexDur.Match(bsEventParam).Value.Replace("video_time='", "").Replace("'", "");
	        // A missing video_time gives an empty string, which is treated as zero seconds so the
	        // conversion does not fail.
	        if (string.IsNullOrEmpty(durationString))
	            durationString = "0";
	        double lenght = Convert.ToDouble(durationString, System.Globalization.CultureInfo.InvariantCulture);
	        string formattedDuration = MHelpers.PosToReadableString(lenght);

	        GeneralControl.CapturedItems newItem = null;
	        try
	        {
	            var fileInfo = new FileInfo(pathToFile);
	            if (fileInfo.Exists)
	            {
	                newItem = new GeneralControl.CapturedItems
	                {
	                    FullPath = fileInfo.FullName,
	                    FileName = GeneralControl.Truncate(fileInfo.Name, 50),
	                    Duration = formattedDuration,
	                    Lenght = lenght
	                };
	                // The first entry with the same full path is removed before the new one is
	                // added, so a rewritten file shows once with its latest duration.
	                bool isListed = false;
	                var toDelete = new GeneralControl.CapturedItems();
	                foreach (GeneralControl.CapturedItems captured in _capturedList.Where(captured => captured.FullPath == newItem.FullPath))
	                {
	                    isListed = true;
	                    toDelete = captured;
	                    break;
	                }
	                if (isListed)
	                {
	                    _capturedList.Remove(toDelete);
	                }
	                _capturedList.Add(newItem);
	            }
	        }
	        catch
	        {
	        }
	        // PostCapturedActions may move or copy the file, so it runs on its own thread. It
	        // receives newItem, which stays null when the file was missing; in that case only the
	        // file operation is attempted and no list path is updated.
	        var thread = new Thread(() =>
	        {
	            PostCapturedActions(pathToFile, newItem);
	        })
	        {
	            Name = "PostCapturedThread"
	        };
	        thread.Start();
	    }

		/// <summary>
		/// Fills CaptureFormat with every writer format, followed by the saved template names, and
		/// selects the writer's current format. When that format is not in the list, index 3 is
		/// selected with IsDefaultFormat set, so the SelectionChanged handler that runs during the
		/// assignment picks codec index 1 for both codec lists. If index 3 cannot be set, the first
		/// format is used. IsDefaultFormat is cleared again before the templates are appended.
		/// </summary>
		private void FillWriter()
		{
			List<string> templates = MainWindow.MainSettings.Templates;
			int nCount;
			_mainWriter.ConfigGetCount("format", out nCount);
			_formatsCount = nCount;
			CaptureFormat.Items.Clear();
			string format = null;
			for (int i = 0; i < nCount; i++)
			{
				_mainWriter.ConfigGetByIndex("format", i, ref format);
				CaptureFormat.Items.Add(format);
			}

			string configFormat;
			IMAttributes attr;
			_mainWriter.ConfigGet("format", out configFormat, out attr);
			// The search stops on the first match. With no match the index ends at the last item,
			// which the equality check below then rejects.
			int selectedIndex = -1;
			if (CaptureFormat.Items.Count > 0 && configFormat != null)
			{
				foreach (string item in CaptureFormat.Items)
				{
					selectedIndex++;
					if (item == configFormat)
						break;
				}
			}
			IsDefaultFormat = false;
			if (selectedIndex >= 0 && (string)CaptureFormat.Items[selectedIndex] == configFormat)
			{
				CaptureFormat.SelectedIndex = selectedIndex;
			}
			else
			{
				try
				{
					IsDefaultFormat = true;
					CaptureFormat.SelectedIndex = 3;
				}
				catch (Exception)
				{
					IsDefaultFormat = false;
					CaptureFormat.SelectedIndex = 0;

				}
			}
			IsDefaultFormat = false;
			foreach (string s in templates)
			{
				if (s != "")
				{
					string temp = s.Substring(0, s.IndexOf(MainWindow.MainSettings.Splitter, StringComparison.Ordinal));
					CaptureFormat.Items.Add(temp);
				}
			}
		}

		/// <summary>
		/// Applies the chosen list entry to the writer. An index below _formatsCount is a plain
		/// writer format: it is set and the codec lists are refilled from the writer. A higher
		/// index is a saved template, whose text is parsed into a format, a video codec, an audio
		/// codec and extra key='value' attributes that are pushed into the writer before the codec
		/// lists are refilled. Unless a template is rejected early, both paths end with the
		/// Configuration text refreshed.
		/// </summary>
		private void CaptureFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;
			if (CaptureFormat.SelectedIndex >= _formatsCount)
			{
				// Templates follow the writer formats, so the template index is the list index
				// minus _formatsCount; with 12 formats, list index 14 reads Templates[2].
				int selectedTemp = CaptureFormat.SelectedIndex - _formatsCount;
				string template = MainWindow.MainSettings.Templates[selectedTemp];

				// Everything after the first Splitter is the settings text built by
				// AddToTemplatesClick: captureFormat='...' videoCodec='...' audioCodec='...'
				// followed by the saved configuration.
				string newTemplate = template.Substring(template.IndexOf(MainWindow.MainSettings.Splitter, StringComparison.Ordinal) + MainWindow.MainSettings.Splitter.Length);
				// The video::key='value' and audio::key='value' entries are collected first and
				// then cut out of the text, so the later name searches and the generic attribute
				// loop see only format-level settings.
				Regex regVideoPattern = new Regex("video::(.+?)'(.+?)'");
				MatchCollection videoMatches = regVideoPattern.Matches(newTemplate);

				Regex regAudioPattern = new Regex("audio::(.+?)'(.+?)'");
				MatchCollection audioMatches = regAudioPattern.Matches(newTemplate);

				newTemplate = audioMatches.Cast<Match>().Aggregate(newTemplate, (current, audioMatch) => current.Replace(audioMatch.Value, ""));
				newTemplate = videoMatches.Cast<Match>().Aggregate(newTemplate, (current, videoMatch) => current.Replace(videoMatch.Value, ""));

				Regex formatPattern = new Regex("captureFormat='(.+?)'");
				Match formatMatch = formatPattern.Match(newTemplate);
				// "captureFormat='" is 15 characters and "videoCodec='" and "audioCodec='" are 12
				// each, so each Substring drops the key and the opening quote and the Replace
				// drops the closing quote; captureFormat='MP4' gives MP4.
				string format = formatMatch.Success ? formatMatch.Value.Substring(15) : string.Empty;
				format = format.Replace("'", "");

				Regex videoPattern = new Regex("videoCodec='(.+?)'");
				Match videoMatch2 = videoPattern.Match(newTemplate);
				string videoCod = videoMatch2.Success ? videoMatch2.Value.Substring(12) : string.Empty;
				videoCod = videoCod.Replace("'", "");

				Regex audioPattern = new Regex("audioCodec='(.+?)'");
				Match audioMatch2 = audioPattern.Match(newTemplate);
				string audioCod = audioMatch2.Success ? audioMatch2.Value.Substring(12) : string.Empty;
				audioCod = audioCod.Replace("'", "");

				// All three names are required. A template missing any of them is reported, and
				// the method returns before any writer setting is changed.
				if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(videoCod) || string.IsNullOrEmpty(audioCod))
				{
					CustomMessage.Display("Template is corrupted", Window.GetWindow(this));
					return;
				}

				// Setting the format returns its attribute set, and the template's format-level
				// attributes are written into it below.
				IMAttributes attributes = null;
				_mainWriter.ConfigSet("format", format, out attributes);

				// In playlist-only mode the template's format must report a non-zero network
				// attribute. If the attribute cannot be read it counts as zero; the list then
				// jumps back to the first entry and the user is told.
				if (PlaylistOnly)
				{
					int netCount = 0;
					try
					{
						string outRes;
						IMAttributes outA;
						_mainWriter.ConfigGet("format", out outRes, out outA);
						outA.AttributesBoolGet("network", ref netCount);
					}
					catch (Exception)
					{
						// ignored
					}

					if (netCount == 0)
					{
						CaptureFormat.SelectedIndex = 0;
						CustomMessage.Display(Properties.Resources.NotNetworkTemplate, Window.GetWindow(this));
						return;
					}
				}

				// Removes the three leading name fields, leaving only the key='value' pairs of the
				// saved configuration.
				newTemplate = newTemplate.Replace("captureFormat='" + format + "' videoCodec='" + videoCod + "' audioCodec='" + audioCod + "' ","" ).Trim();

				if (newTemplate.Length > 0)
				{
					// Each space-separated item has the form key='value', and items that mention
					// "format" are skipped. The value starts two characters after '=' to pass the
					// opening quote, and its last character, the closing quote, is cut, so
					// bitrate='5M' sets bitrate to 5M.
					string[] listOfProps = newTemplate.Split(' ');
					foreach (string item in listOfProps)
					{
						if (item.Contains("format"))
							continue;
						string value = item.Substring(item.IndexOf("=", StringComparison.Ordinal) + 2);
						string key = item.Substring(0, item.IndexOf("=", StringComparison.Ordinal));
						value = value.Substring(0, value.Length - 1);

						if (attributes != null)
							attributes.AttributesStringSet(key, value);
					}
				}

				// If the named video codec cannot be set, the template's video::codec entry is
				// tried instead. If both fail, the template is reported as corrupted and the
				// method stops with the format already applied.
				try
				{
					_mainWriter.ConfigSet("format::video", videoCod, out attributes);
				}
				catch (Exception)
				{
					try
					{
						foreach (Match match in videoMatches)
						{
							if (match.Value.Contains("video::codec"))
							{
								string value = match.Value.Substring(match.Value.IndexOf("=", StringComparison.Ordinal) + 2);
								value = value.Substring(0, value.Length - 1);
								_mainWriter.ConfigSet("format::video", value, out attributes);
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

				// The remaining video:: entries become attributes of the codec that was just set,
				// with the video:: prefix removed from the key; video::bitrate='5M' sets bitrate
				// to 5M.
				foreach (Match match in videoMatches)
				{
					if (match.Value.Contains("video::codec"))
						continue;
					string value = match.Value.Substring(match.Value.IndexOf("=", StringComparison.Ordinal) + 2);
					string key = match.Value.Substring(0, match.Value.IndexOf("=", StringComparison.Ordinal)).Replace("video::", "");
					value = value.Substring(0, value.Length - 1);

					if (attributes != null)
						attributes.AttributesStringSet(key, value);
				}

				// Audio follows the same order: the codec by name, then the audio::codec entry as
				// a fallback, then the remaining audio:: attributes.
				try
				{
					_mainWriter.ConfigSet("format::audio", audioCod, out attributes);
				}
				catch
				{
					try
					{
						foreach (Match match in audioMatches)
						{
							if (match.Value.Contains("audio::codec"))
							{
								string value = match.Value.Substring(match.Value.IndexOf("=", StringComparison.Ordinal) + 2);
								value = value.Substring(0, value.Length - 1);
								_mainWriter.ConfigSet("format::audio", value, out attributes);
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
				
				foreach (Match match in audioMatches)
				{
					if (match.Value.Contains("audio::codec"))
						continue;
					string value = match.Value.Substring(match.Value.IndexOf("=", StringComparison.Ordinal) + 2);
					string key = match.Value.Substring(0, match.Value.IndexOf("=", StringComparison.Ordinal)).Replace("audio::", "");
					value = value.Substring(0, value.Length - 1);

					if (attributes != null)
						attributes.AttributesStringSet(key, value);
				}

				// Refilling a codec list fires SelectionChanged. FakeSelection stands in for the
				// real handler, so clearing and reselecting does not push codecs back into the
				// writer; the real handler is restored afterwards.
				int nCount;
				_mainWriter.ConfigGetCount("format::video", out nCount);
				VideoCodec.SelectionChanged -= VideoCodec_SelectionChanged;
				VideoCodec.SelectionChanged += FakeSelection;
				VideoCodec.Items.Clear();
				string data = null;
				string codecConfig;
				IMAttributes codecAttr;
				for (int i = 0; i < nCount; i++)
				{
					_mainWriter.ConfigGetByIndex("format::video", i, ref data);
					// Video items are ComboBoxItem objects whose Tag holds the codec name, which
					// VideoCodec_SelectionChanged reads back; the audio items below are plain
					// strings.
					var item = new ComboBoxItem
					{
						Tag = data
					};
					item.Content = data;
					VideoCodec.Items.Add(item);
				}
				_mainWriter.ConfigGet("format::video", out codecConfig, out codecAttr);
				int index = -1;
				if (VideoCodec.Items.Count > 0 && codecConfig != null)
				{
					foreach (ComboBoxItem item in VideoCodec.Items)
					{
						index++;
						if (item.Tag.ToString() != codecConfig)
							continue;
						break;
					}
				}
				// After a default-format fallback the second codec is chosen; otherwise the
				// writer's current codec, or the first item when the search gave nothing.
				if (IsDefaultFormat)
				{
					try
					{
						VideoCodec.SelectedIndex = 1;
					}
					catch (Exception)
					{
						VideoCodec.SelectedIndex = 0;
					}
				}
				else
				{
					VideoCodec.SelectedIndex = index >= 0 ? index : 0;
				}
				VideoCodec.SelectionChanged -= FakeSelection;
				VideoCodec.SelectionChanged += VideoCodec_SelectionChanged;

				_mainWriter.ConfigGetCount("format::audio", out nCount);
				AudioCodec.SelectionChanged -= AudioCodec_SelectionChanged;
				AudioCodec.SelectionChanged += FakeSelection;
				AudioCodec.Items.Clear();
				for (int i = 0; i < nCount; i++)
				{
					_mainWriter.ConfigGetByIndex("format::audio", i, ref data);
					AudioCodec.Items.Add(data);
				}
				_mainWriter.ConfigGet("format::audio", out codecConfig, out codecAttr);
				index = -1;
				if (AudioCodec.Items.Count > 0 && !string.IsNullOrEmpty(codecConfig))
				{
					foreach (string item in AudioCodec.Items)
					{
						index++;
						if (item == codecConfig)
							break;
					}
				}
				if (IsDefaultFormat)
				{
					try
					{
						AudioCodec.SelectedIndex = 1;
					}
					catch (Exception)
					{
						AudioCodec.SelectedIndex = 0;
					}
				}
				else
				{
					AudioCodec.SelectedIndex = index >= 0 ? index : 0;
				}
				AudioCodec.SelectionChanged -= FakeSelection;
				AudioCodec.SelectionChanged += AudioCodec_SelectionChanged;

				UpdateCaptureConfiguration();
			}
			else
			{
				// Plain format: set it on the writer, refresh the configuration text, then refill
				// the codec lists from the writer.
				if (CaptureFormat.SelectedItem != null && CaptureFormat.SelectedIndex < _formatsCount)
				{
					IMAttributes attributes;
					_mainWriter.ConfigSet("format", CaptureFormat.SelectedItem.ToString(), out attributes);
				}

				UpdateCaptureConfiguration();
				int nCount;
				string data = null;
				string codecConfig;
				IMAttributes codecAttr;
				int index;
				_mainWriter.ConfigGetCount("format::video", out nCount);
				// Here the placeholder handler is in place only while the list is cleared. The
				// real handler is back before items are added and the selection is set, so the
				// chosen codec is written to the writer and the configuration is refreshed by that
				// handler.
				VideoCodec.SelectionChanged -= VideoCodec_SelectionChanged;
				VideoCodec.SelectionChanged += FakeSelection;
				VideoCodec.Items.Clear();
				VideoCodec.SelectionChanged -= FakeSelection;
				VideoCodec.SelectionChanged += VideoCodec_SelectionChanged;
				for (int i = 0; i < nCount; i++)
				{
					_mainWriter.ConfigGetByIndex("format::video", i, ref data);
					var item = new ComboBoxItem
					{
						Tag = data
					};
					item.Content = data;
					VideoCodec.Items.Add(item);
				}
				_mainWriter.ConfigGet("format::video", out codecConfig, out codecAttr);
				index = -1;
				if (VideoCodec.Items.Count > 0 && codecConfig != null)
				{
					foreach (ComboBoxItem item in VideoCodec.Items)
					{
						index++;
						if (item.Tag.ToString() != codecConfig)
							continue;
						break;
					}
				}
				if (IsDefaultFormat)
				{
					try
					{
						VideoCodec.SelectedIndex = 1;
					}
					catch (Exception)
					{
						VideoCodec.SelectedIndex = 0;
					}
				}
				else
				{
					VideoCodec.SelectedIndex = index >= 0 ? index : 0;
				}

				_mainWriter.ConfigGetCount("format::audio", out nCount);
				AudioCodec.SelectionChanged -= AudioCodec_SelectionChanged;
				AudioCodec.SelectionChanged += FakeSelection;
				AudioCodec.Items.Clear();
				AudioCodec.SelectionChanged -= FakeSelection;
				AudioCodec.SelectionChanged += AudioCodec_SelectionChanged;
				for (int i = 0; i < nCount; i++)
				{
					_mainWriter.ConfigGetByIndex("format::audio", i, ref data);
					AudioCodec.Items.Add(data);
				}
				_mainWriter.ConfigGet("format::audio", out codecConfig, out codecAttr);
				index = -1;
				if (AudioCodec.Items.Count > 0 && !string.IsNullOrEmpty(codecConfig))
				{
					foreach (string item in AudioCodec.Items)
					{
						index++;
						if (item == codecConfig)
							break;
					}
				}
				if (IsDefaultFormat)
				{
					try
					{
						AudioCodec.SelectedIndex = 1;
					}
					catch (Exception)
					{
						AudioCodec.SelectedIndex = 0;
					}
				}
				else
				{
					AudioCodec.SelectedIndex = index >= 0 ? index : 0;
				}
			}
		}

		/// <summary>
		/// Placeholder handler that only marks the event as handled while a codec list is being
		/// rebuilt.
		/// </summary>
		private void FakeSelection(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Sets the chosen video codec from the Tag of its ComboBoxItem, then refreshes the
		/// configuration text.
		/// </summary>
		private void VideoCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;

			IMAttributes attributes;
			_mainWriter.ConfigSet("format::video", ((ComboBoxItem)VideoCodec.SelectedItem).Tag.ToString(), out attributes);
			UpdateCaptureConfiguration();
		}

		/// <summary>
		/// Sets the chosen audio codec from the item's string, then refreshes the configuration
		/// text.
		/// </summary>
		private void AudioCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;
			IMAttributes attributes;
			_mainWriter.ConfigSet("format::audio", AudioCodec.SelectedItem.ToString(), out attributes);
			UpdateCaptureConfiguration();
		}

		/// <summary>
		/// Opens the attributes dialog on the current video codec's attribute set; after the modal
		/// dialog closes, the configuration text is refreshed to show any edits.
		/// </summary>
		private void VideoCodecConfig_Click(object sender, RoutedEventArgs e)
		{
			IMAttributes attributes;
			string outString;
			_mainWriter.ConfigGet("format::video", out outString, out attributes);
			var attw = new AttributesWindow
			{
				Owner = Window.GetWindow(this),
				Title = outString
			};

			attw.SetControlledObject(attributes, outString);
			attw.ShowDialog();
			UpdateCaptureConfiguration();
		}

		/// <summary>
		/// Same as the video dialog, but for the current audio codec's attributes.
		/// </summary>
		private void AudioCodecConfig_Click(object sender, RoutedEventArgs e)
		{
			IMAttributes attributes;
			string outString;
			_mainWriter.ConfigGet("format::audio", out outString, out attributes);
			var attw = new AttributesWindow
			{
				Owner = Window.GetWindow(this),
				Title = outString
			};

			attw.SetControlledObject(attributes, outString);
			attw.ShowDialog();
			UpdateCaptureConfiguration();
		}

		/// <summary>
		/// Same dialog for the attributes of the current container format.
		/// </summary>
		private void CaptureFOrmatConfig_Click(object sender, RoutedEventArgs e)
		{
			IMAttributes attributes;
			string outString;
			_mainWriter.ConfigGet("format", out outString, out attributes);
			var attw = new AttributesWindow
			{
				Owner = Window.GetWindow(this),
				Title = outString
			};
			attw.SetControlledObject(attributes, outString);
			attw.ShowDialog();
			UpdateCaptureConfiguration();
		}

		/// <summary>
		/// Shows the writer's full configuration string; this text is what the start handlers pass
		/// to WriterNameSet.
		/// </summary>
		private void UpdateCaptureConfiguration()
		{
			string config;
			_mainWriter.ConfigGetAll(1, out config);
			Configuration.Text = config;
		}

		/// <summary>
		/// Lets the user pick the output file; the overwrite prompt is on unless IsRenaming is
		/// "False". The filter is built from the format's extensions attribute when it is present;
		/// for format MP4 with extensions "mp4,mov" it is "MP4 Files (*.mp4;*.mov)|*.mp4;*.mov|All
		/// Files (*.*)|*.*". Otherwise a fixed list of common containers is offered.
		/// </summary>
		private void DestinationSet_Click(object sender, RoutedEventArgs e)
		{
			var open = new SaveFileDialog
			{
                OverwritePrompt = MainWindow.MainSettings.IsRenaming != "False"
			};
			int nCount;
			string format;
			string extensionList;
			IMAttributes attr;
			_mainWriter.ConfigGet("format", out format, out attr);
			attr.AttributesHave("extensions", out nCount, out extensionList);
			
			if (extensionList == null)
			{
                open.Filter =
					"MPEG-4 Files (*.mp4)|*.mp4|MOV Files (*.mov)|*.mov|MXF Files (*.mxf)|*.mxf|MPEG-2 Files (*.mpg)|*.mpg|MPEG-2 TS Files (*.ts)|*.ts|MKV Files (*.mkv)|*.mkv|WebM Files (*.webm)|*.webm|AVI Files (*.avi)|*.avi|All Files (*.*)|*.*";
			}
			else
			{
				string[] extensions = extensionList.Split(',');
				string filter = "";

				foreach (string ext in extensions)
				{
					if (filter.Length > 0)
						filter += ";*." + ext;
					else
						filter = "*." + ext;
				}

                open.Filter = format + " Files (" + filter + ")|" + filter + "|All Files (*.*)|*.*";
			}

			if (open.ShowDialog() == true)
			{
				DestinationPath.Text = open.FileName;
			}
		}

		/// <summary>
		/// Starts or resumes the main writer. A paused writer is simply resumed, and a running one
		/// is given empty name and configuration strings while its file is queued for the captured
		/// list. Otherwise a destination is required, and the picker opens if it is empty. A free
		/// numbered file name is chosen, fast transcoding is applied if allowed, and the writer
		/// starts with the Configuration text. If any step of the start throws, the error is shown
		/// and the fast-transcoding properties are put back.
		/// </summary>
		private void CaptureStart_Click(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(StartCaptureControlEvent));
			eMState state = default(eMState);
			_mainWriter.ObjectStateGet(out state);
			if (state == eMState.eMS_Paused)
			{
				_mainWriter.ObjectStart(_mainObject);
				return;
			}
			if (state == eMState.eMS_Running)
			{
				_mainWriter.WriterNameSet("", "");
				var thread = new Thread(() =>
				{
					addPwrItem(_mainWriter);
				})
				{
					Name = "AddPWRItem"
				};
				thread.Start();
				return;
			}
			if (DestinationPath.Text.Trim() == string.Empty)
			{
				DestinationSet_Click(null, null);
				if (DestinationPath.Text.Trim() == string.Empty)
					return;
			}

			int i = 1;
			string path;
			string name;
			string fileExtension;
			string directory;
			string numberedName;
			try
			{
				name = Path.GetFileNameWithoutExtension(DestinationPath.Text);
				fileExtension = Path.GetExtension(DestinationPath.Text);
				directory = Path.GetDirectoryName(DestinationPath.Text);
				path = DestinationPath.Text;
			}
			catch (Exception)
			{
				CustomMessage.Display(Properties.Resources.WrongDestination,Window.GetWindow(this));
				return;
			}
			// Finds the first free numbered name: if D:\rec\a.mp4 and a(1).mp4 both exist, the
			// loop gives D:\rec\a(2).mp4.
			while (File.Exists(path))
			{
				numberedName = string.Format("{0}({1})", name, i++);
				if (directory != null) path = Path.Combine(directory, numberedName + fileExtension);
			}

			// With renaming set to "False", an existing file is not renamed: the user either
			// confirms overwriting the typed path or the start is cancelled.
			if (File.Exists(DestinationPath.Text.Trim()) && MainWindow.MainSettings.IsRenaming == "False")
			{
				var isRemember = new CheckBox();
			   if (CustomMessage.Display(Properties.Resources.CCExistedFile,
               Properties.Resources.FileExist, isRemember,  Window.GetWindow(this)) == MessageBoxResult.OK)
			   {
			   		path = DestinationPath.Text;
			   }
			   else
			   {
			   		return;
			   }

			}

			try
			{
				// Fast transcoding is switched off for formats whose network attribute is
				// non-zero; a failed read leaves the value at zero.
				int nowNetwork = 0;
				try
				{
					string outRes;
					IMAttributes outA;
					_mainWriter.ConfigGet("format", out outRes, out outA);
					outA.AttributesBoolGet("network", ref nowNetwork);
				}
				catch (Exception)
				{
					// ignored
				}
				if (nowNetwork != 0)
				{
					FastTranscodingBox.IsChecked = false;
				}
				// Fast transcoding turns off the source's active_frc, lets its preview drop
				// frames, turns the writer's rate_control on and its pull_mode off;
				// CaptureStop_Click and the catch below set the opposite values.
				if (FastTranscodingBox.IsChecked == true)
				{
					((IMProps)_mainObject).PropsSet("active_frc", "false");
					((IMProps)_mainObject).PropsSet("preview.drop_frames", "true");
					_mainWriter.PropsSet("rate_control", "true");
					_mainWriter.PropsSet("pull_mode", "false");
				}
				CheckConfiguration(Configuration.Text);
				_mainWriter.WriterNameSet(path, Configuration.Text);
				_mainWriter.ObjectStart(_mainObject);
				// The file entry is added from a worker thread, because addPwrItem waits before it
				// checks that the file exists.
				var thread = new Thread(() =>
				{
					addPwrItem(_mainWriter);
				})
				{
					Name = "AddPWRItem"
				};
				thread.Start();
				isStarted = true;
				FastTranscodingBox.IsEnabled = false;
				// Keeps the drop-down short: once more than 10 paths are held, the oldest is
				// removed before the current one may be added.
				if (history.Count > 10)
					history.RemoveAt(0);
				bool isInHistory = false;
				foreach (string savedPath in history)
				{
					if (savedPath == DestinationPath.Text)
					{
						isInHistory = true;
					}
				}
				if (!isInHistory)
					history.Add(DestinationPath.Text);
				_writerStatusTimer.Start();
			}
			catch (Exception)
			{
				CustomMessage.Display(Properties.Resources.StartCaptureError + " '" + DestinationPath.Text + "'", Window.GetWindow(this));
				if (FastTranscodingBox.IsChecked == true)
				{
					((IMProps)_mainObject).PropsSet("active_frc", "true");
					((IMProps)_mainObject).PropsSet("preview.drop_frames", "false");
					_mainWriter.PropsSet("rate_control", "false");
					_mainWriter.PropsSet("pull_mode", "true");
				}
				FastTranscodingBox.IsEnabled = true;

			}
		}

		/// <summary>
		/// On each tick the statistics are refreshed and the start button is painted: red when
		/// running, yellow when paused, the IconFiller resource otherwise. UpdateTabColor is then
		/// raised with that brush. Exceptions are swallowed, so errors from writer calls never
		/// leave the timer callback.
		/// </summary>
		private void writerStatusTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				UpdateStatus(_mainWriter);
				eMState state = default(eMState);
				_mainWriter.ObjectStateGet(out state);
				switch (state)
				{
					case eMState.eMS_Running:
				        ((System.Windows.Shapes.Path)CaptureStart.Content).Fill = Brushes.Red;
				        WriterStat.Background = (Brush) new BrushConverter().ConvertFrom("#FF444444");
				        // The writer is running while isStarted is false when it was started
				        // outside CaptureStart_Click, for example by the scheduled start. Fast
				        // transcoding is then applied by closing the writer and restarting it with
				        // the same name and configuration.
				        if (!isStarted)
				        {
				            FastTranscodingBox.IsEnabled = false;
				            if (FastTranscodingBox.IsChecked == true)
				            {
				                // The handler is detached during the restart and reattached in
				                // finally, even if a writer call throws.
				                _writerStatusTimer.Tick -= writerStatusTimer_Tick;
				                try
				                {
				                    string writerName;
				                    _mainWriter.WriterNameGet(out writerName);
				                    string config;
				                    _mainWriter.ConfigGetAll(1, out config);
				                    _mainWriter.ObjectClose();
				                    CheckConfiguration(config);
				                    _mainWriter.WriterNameSet(writerName, config);
				                    ((IMProps)_mainObject).PropsSet("active_frc", "false");
				                    ((IMProps)_mainObject).PropsSet("preview.drop_frames", "true");
				                    _mainWriter.PropsSet("rate_control", "true");
				                    _mainWriter.PropsSet("pull_mode", "false");
				                    _mainWriter.ObjectStart(_mainObject);
				                }
				                finally
				                {
				                    _writerStatusTimer.Tick += writerStatusTimer_Tick;
				                }
				            }
				            isStarted = true;
				        }
						break;
					case eMState.eMS_Paused:
				        ((System.Windows.Shapes.Path)CaptureStart.Content).Fill = Brushes.Yellow;
				        WriterStat.Background = (Brush) new BrushConverter().ConvertFrom("#FF2f2f2f");
						break;
					default:
				        ((System.Windows.Shapes.Path)CaptureStart.Content).Fill = (Brush) this.FindResource("IconFiller");
				        WriterStat.Background = (Brush) new BrushConverter().ConvertFrom("#FF2f2f2f");
				        // Not running after this control started it means the capture ended on its
				        // own or by a scheduled stop, so CaptureStop_Click does the usual cleanup.
				        // That call runs this method again, but isStarted is already false by
				        // then, so the recursion goes no deeper.
				        if (isStarted)
				        {
				            FastTranscodingBox.IsEnabled = true;
				            CaptureStop_Click(null, null);
				        }
						break;
				}
				RaiseEvent(new RoutedEventArgs(UpdateTabColorEvent, ((System.Windows.Shapes.Path)CaptureStart.Content).Fill));
			}
			catch
			{
				// ignored
			}
		}

		/// <summary>
		/// Fills the status labels from the writer's state, its file path, and the stat:: and
		/// stat::last:: properties; each missing value is shown as 0. The drive is the path up to
		/// and including the first backslash, so D:\rec\a.mp4 gives D:\. A path with no backslash
		/// gives an empty string, and the disk-space line is then left unchanged.
		/// </summary>
		private void UpdateStatus(MWriterClass pCapture)
		{
			eMState state = default(eMState);
			pCapture.ObjectStateGet(out state);
			WriterStateLabel.Content = MHelpers.StateToString(state);
			string text = Properties.Resources.WSState + MHelpers.StateToString(state) + " ";
			string path;
			pCapture.WriterNameGet(out path);
			string diskPath =null;
			try
			{
				if (!string.IsNullOrEmpty(path))
				{
					diskPath = path.Substring(0, path.IndexOf("\\", StringComparison.Ordinal) + 1);
				}
			}
			catch (Exception)
			{
				
			}
			try
			{
				if (!string.IsNullOrEmpty(diskPath))
				{
					var drive = new DriveInfo(diskPath);
					// Bytes divided by 1024 three times give GiB, shown with two decimals;
					// 53687091200 bytes shows as 50.00.
					double freeGb = drive.AvailableFreeSpace/1024f/1024/1024;
					double totalGb = drive.TotalSize/1024f/1024/1024;
					string diskText = Properties.Resources.Diskspace + " " + freeGb.ToString("0.00") + " " + Properties.Resources.GB + " " +
							Properties.Resources.freeof + " " + totalGb.ToString("0.00") + " " + Properties.Resources.GB;
					WriterStatFreeSpace.Text = diskText;

				}	
			}
			catch (Exception)
			{
				
			}
			
			WriterPathLabel.Content = path;
			text = text + Environment.NewLine + " " + Properties.Resources.WSDestination + path + " ";
			text = text + Environment.NewLine + " " + Properties.Resources.TOTAL;
			string result;
			pCapture.PropsGet("stat::frames", out result);
			result = string.IsNullOrEmpty(result) ? "0" : result;
			WriterTotalFramesLabel.Content = Properties.Resources.WSFrames + " " + result;
			pCapture.PropsGet("stat::fps", out result);
			result = string.IsNullOrEmpty(result) ? "0" : result;
			// fps is parsed with the invariant culture and shown with two decimals; the time
			// values go through DblStrTrim to three.
			double fps = Convert.ToDouble(result, CultureInfo.InvariantCulture);
			WriterTotalFpsLabel.Content = Properties.Resources.FPS + " " + fps.ToString("0.00");
			pCapture.PropsGet("stat::video_time", out result);
			result = string.IsNullOrEmpty(result) ? "0" : result;
			WriterTotalVideoTimeLabel.Content = Properties.Resources.WSVideoTime + " " + DblStrTrim(result, 3);
			pCapture.PropsGet("stat::breaks", out result);
			result = string.IsNullOrEmpty(result) ? "0" : result;
			WriterTotalBreaksLabel.Content =Properties.Resources.WSBreaks  + " " + result ;
			pCapture.PropsGet("stat::samples", out result);
			result = string.IsNullOrEmpty(result) ? "0" : result;
			WriterTotalAudioSamplesLabel.Content = Properties.Resources.WSSamples + " " + result;
			pCapture.PropsGet("stat::audio_time", out result);
			result = string.IsNullOrEmpty(result) ? "0" : result;
			WriterTotalAudioTimeLabel.Content = Properties.Resources.WSAudioTime + " " + DblStrTrim(result, 3);
			pCapture.PropsGet("stat::last::frames", out result);
			result = string.IsNullOrEmpty(result) ? "0" : result;
			WriterLastFramesLabel.Content = Properties.Resources.WSFrames + " " + result;
			pCapture.PropsGet("stat::last::video_time", out result);
			result = string.IsNullOrEmpty(result) ? "0" : result;
			WriterLastVideoTimeLabel.Content = Properties.Resources.WSVideoTime + " " + DblStrTrim(result, 3);
			pCapture.PropsGet("stat::last::breaks", out result);
			result = string.IsNullOrEmpty(result) ? "0" : result;
			WriterLastBreaksLabel.Content = Properties.Resources.WSBreaks + " " + result;
			pCapture.PropsGet("stat::last::samples", out result);
			result = string.IsNullOrEmpty(result) ? "0" : result;
			WriterLastAudioSamplesLabel.Content = Properties.Resources.WSSamples + " " + result;
			pCapture.PropsGet("stat::last::audio_time", out result);
			result = string.IsNullOrEmpty(result) ? "0" : result;
			WriterLastAudioTimeLabel.Content = Properties.Resources.WSAudioTime + " " + DblStrTrim(result, 3);
		}

		/// <summary>
		/// Forces a decimal string to exactly nPeriod digits after the last dot, without rounding.
		/// With nPeriod 3, "12.34567" becomes "12.345", "1.2" becomes "1.200" and "5" becomes
		/// "5.000"; null gives "0".
		/// </summary>
		private string DblStrTrim(string str, int nPeriod)
		{
			if (str == null)
				return "0";

			int nDotIdx = str.LastIndexOf('.');
			int nAfter = nDotIdx >= 0 ? str.Length - nDotIdx - 1 : 0;

			if (nAfter > nPeriod)
				return str.Substring(0, nDotIdx + nPeriod + 1);
			else
			{
				if (nDotIdx < 0)
					str += ".";

				for (int i = nAfter; i < nPeriod; i++)
					str += "0";

				return str;
			}
		}

		/// <summary>
		/// Calls WriterSkip(0) on the writer; the status tick then shows whatever state results.
		/// </summary>
		private void CapturePause_Click(object sender, RoutedEventArgs e)
		{
			_mainWriter.WriterSkip(0);
		}

		/// <summary>
		/// Closes the writer and resets the control: the timer is stopped, isStarted is cleared and
		/// the fast-transcoding properties are restored. One last status tick repaints the idle
		/// state. Clearing the stop checkbox and calling StopTimeCheck removes every "stop" task
		/// from the writer's scheduler.
		/// </summary>
		private void CaptureStop_Click(object sender, RoutedEventArgs e)
		{
			StartTimeDurCheckBox.IsChecked = false;
			_mainWriter.ObjectClose();
			_writerStatusTimer.Stop();
			isStarted = false;
			FastTranscodingBox.IsEnabled = true;
			if (FastTranscodingBox.IsChecked == true)
			{
				((IMProps)_mainObject).PropsSet("active_frc", "true");
				((IMProps)_mainObject).PropsSet("preview.drop_frames", "false");
				_mainWriter.PropsSet("rate_control", "false");
				_mainWriter.PropsSet("pull_mode", "true");
			}
			writerStatusTimer_Tick(null, null);
			StopTimeDurCheckBox.IsChecked = false;
			toCheckProtect = false;
			StopTimeCheck(null, null);
			toCheckProtect = true;
		}

		#region Duaration MaxStop

		/// <summary>
		/// Checking the box applies the picker's current value as max_duration; unchecking it sets
		/// max_duration to 0.
		/// </summary>
		private void MaxDurCheckBox_Click(object sender, RoutedEventArgs e)
		{
			if (MaxDurCheckBox.IsChecked == true)
			{
				MaxFileDur.IsEnabled = true;
				MaxFileDur_ValueChanged(null, null);
			}
			else
			{
				MaxFileDur.IsEnabled = false;
				_mainWriter.PropsSet("max_duration", "0");
			}
		}

		/// <summary>
		/// The picker's time of day is sent in seconds, so 01:30:00 becomes 5400. The null check
		/// covers events raised before a writer is attached.
		/// </summary>
		private void MaxFileDur_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (_mainWriter != null && MaxFileDur.Value != null)
			{
				_mainWriter.PropsSet("max_duration", MaxFileDur.Value.Value.TimeOfDay.TotalSeconds.ToString());
			}
		}

		#endregion Duaration MaxStop

		#endregion Writer

		/// <summary>
		/// Pressing Enter in the destination box starts the capture, just like the start button.
		/// </summary>
		private void DestinationPath_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				CaptureStart_Click(null, null);
			}
		}

		#region Double Click for Timer

		/// <summary>
		/// Schedules or cancels the writer start. When checked, it is refused while the writer is
		/// running. The start time is the picked time, moved one day ahead if it is earlier than
		/// now (at 18:00 a 09:00 pick means 09:00 tomorrow), or now if no time is picked. A
		/// destination is required, the writer gets its name and configuration at once, a "start"
		/// command is added to its scheduler, and the status timer begins polling.
		/// </summary>
		private void StartAtCheckBox(object sender, RoutedEventArgs e)
		{
			if (StartTimeDurCheckBox.IsChecked == true)
			{
				eMState state = default(eMState);
				_mainWriter.ObjectStateGet(out state);
				if (state == eMState.eMS_Running)
				{
					CustomMessage.Display(Properties.Resources.CapturingIsStarted, Window.GetWindow(this));
					StartTimeDurCheckBox.IsChecked = false;
					return;
				}
				_dtStart = DateTime.Now;
				if (StartTimePicker.Value.HasValue)
				{
					DateTime endTime = StartTimePicker.Value.Value;
					_dtStart = DateTime.Compare(_dtStart, endTime) <= 0 ? endTime : endTime.AddDays(1);
				}
				if (DestinationPath.Text.Trim() == string.Empty)
				{
					CustomMessage.Display(Properties.Resources.NoDestination, Window.GetWindow(this));
					StartTimeDurCheckBox.IsChecked = false;
					return;
				}
				CheckConfiguration(Configuration.Text);
				_mainWriter.WriterNameSet(DestinationPath.Text, Configuration.Text);

				// M_DATETIME is filled to the second; milliseconds are dropped.
				M_DATETIME dtStart = new M_DATETIME()
				{
					nYear = _dtStart.Year,
					nMonth = _dtStart.Month,
					nDay = _dtStart.Day,
					nHour = _dtStart.Hour,
					nMinute = _dtStart.Minute,
					nSecond = _dtStart.Second
				};
				_mainWriter.SchedulerCommandAdd(ref dtStart, "start", "", _mainObject, ref _pStartTask);
				_writerStatusTimer.Start();
			}
			if (StartTimeDurCheckBox.IsChecked == false)
			{
				int nCount = 0;
				if (_mainWriter != null)
					_mainWriter.SchedulerGetCount(ref nCount);
				// Matching tasks are collected first and removed afterwards, so the removals do
				// not shift the indices still being read.
				var arrRemove = new List<MItem>();
				for (int i = 0; i < nCount; i++)
				{
					M_DATETIME dtTask = new M_DATETIME();
					string strFunc = null;
					if (_mainWriter != null)
					{
						MItem pTask = null;
						_mainWriter.SchedulerGetByIndex(i, ref dtTask, ref strFunc, ref pTask);
						if (strFunc == "start")
						{
							arrRemove.Add(pTask);
						}
					}
				}

				foreach (var item in arrRemove)
				{
					if (_mainWriter != null)
						_mainWriter.SchedulerRemove(item);
				}
				_writerStatusTimer.Stop();
			}

		}

		/// <summary>
		/// Schedules or cancels the writer stop. The base time is now, or the scheduled start if
		/// that is later. The picked stop time is used as it is if it is not earlier than the base,
		/// otherwise one day later, so with a start at 22:00 and a stop picked at 21:00 the same
		/// day, the stop moves to 21:00 the next day. When unchecked, all "stop" tasks are removed.
		/// </summary>
		private void StopTimeCheck(object sender, RoutedEventArgs e)
		{
			if (StopTimeDurCheckBox.IsChecked == true)
			{
				_dtStop = DateTime.Now;
				if (StartTimeDurCheckBox.IsChecked == true)
				{
					if (DateTime.Compare(_dtStop, _dtStart) <= 0)
						_dtStop = _dtStart;
				}
				if (StopTimePicker.Value.HasValue)
				{
					DateTime endTime = StopTimePicker.Value.Value;
					_dtStop = DateTime.Compare(_dtStop, endTime) <= 0 ? endTime : endTime.AddDays(1);
				}
				M_DATETIME dtStop = new M_DATETIME()
				{
					nYear = _dtStop.Year,
					nMonth = _dtStop.Month,
					nDay = _dtStop.Day,
					nHour = _dtStop.Hour,
					nMinute = _dtStop.Minute,
					nSecond = _dtStop.Second
				};
				_mainWriter.SchedulerCommandAdd(ref dtStop, "stop", "", _mainObject, ref _pStopTask);
			}
			if (StopTimeDurCheckBox.IsChecked == false)
			{
				int nCount = 0;
				if (_mainWriter != null)
					_mainWriter.SchedulerGetCount(ref nCount);
				var arrRemove = new List<MItem>();
				for (int i = 0; i < nCount; i++)
				{
					M_DATETIME dtTask = new M_DATETIME();
					string strFunc = null;
					if (_mainWriter != null)
					{
						MItem pTask = null;
						_mainWriter.SchedulerGetByIndex(i, ref dtTask, ref strFunc, ref pTask);
						if (strFunc == "stop")
						{
							arrRemove.Add(pTask);
						}
					}
				}

				foreach (var item in arrRemove)
				{
					if (_mainWriter != null) 
						_mainWriter.SchedulerRemove(item);
				}
			}

		}

		/// <summary>
		/// Changing the stop time cancels the scheduled stop; the box must be checked again to
		/// schedule the new time.
		/// </summary>
		private void StopTimePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			StopTimeDurCheckBox.IsChecked = false;
			StopTimeCheck(null, null);
		}

		/// <summary>
		/// Changing the start time cancels the scheduled start in the same way.
		/// </summary>
		private void StartTimePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			StartTimeDurCheckBox.IsChecked = false;
			StartAtCheckBox(null, null);
		}
		#endregion

		#region For Global Shortcuts
		/// <summary>
		/// Entry point for global shortcuts; it behaves like the start button.
		/// </summary>
		public void StartCapture()
		{
			CaptureStart_Click(null, null);
		}
		#endregion

		#region Used In Main Window

		/// <summary>
		/// True only when the writer is neither running nor paused and both the destination and the
		/// configuration text are non-empty.
		/// </summary>
		public bool CheckWriter()
		{
			eMState state = default(eMState);
			_mainWriter.ObjectStateGet(out state);
			if (state == eMState.eMS_Paused)
				return false;
			if (state == eMState.eMS_Running)
				return false;

			if (DestinationPath.Text.Trim() == string.Empty)
				return false;
			if (Configuration.Text.Trim() == string.Empty)
				return false;
			return true;
		}

		/// <summary>
		/// Saves the current selections as a template string: the name, the Splitter, then
		/// captureFormat='...' videoCodec='...' audioCodec='...' followed by the configuration
		/// text, which is the layout CaptureFormat_SelectionChanged parses. The settings are saved
		/// and the list is rebuilt, so the new name appears after the writer formats. If the dialog
		/// returns no name, nothing is added.
		/// </summary>
		private void AddToTemplatesClick(object sender, RoutedEventArgs e)
		{
			var adding = new ConfigTemplate
			{
				Owner = Window.GetWindow(this)
			};
			adding.ShowDialog();
			if (string.IsNullOrEmpty(adding.TemplateName))
			{
				return;
			}
			List<string> templates = MainWindow.MainSettings.Templates;
			templates.Add(adding.TemplateName +
			              MainWindow.MainSettings.Splitter +
			              "captureFormat='"
			              + CaptureFormat.SelectedValue + "' videoCodec='" + VideoCodec.SelectedValue + "' audioCodec='" + AudioCodec.SelectedValue + "' " +
			              Configuration.Text);
			MainWindow.MainSettings.Templates = templates;
			MainWindow.MainSettings.Save();
			FillWriter();
		}

		/// <summary>
		/// Rebuilds the full format list with FillWriter, not the playlist-only variant, when a
		/// writer is attached.
		/// </summary>
		public void UpdateConfigList()
		{
			if (_mainWriter != null)
				FillWriter();
		}

		/// <summary>
		/// Raises UpdateTemplate only when the editor reports that its changes were applied.
		/// </summary>
		private void EditTemplatesClick(object sender, RoutedEventArgs e)
		{
			var te = new TemplatesEditor
			{
				Owner = Window.GetWindow(this)
			};
			te.ShowDialog();
			if(te.IsApplied)
			{
				RaiseEvent(new TemplateItem.PlaylistItemEventArgs(UpdateTemplateEvent, sender));
			}

		}
		#endregion

		#region ExternalMs

		/// <summary>
		/// Attaches an external synchronizer to the main writer, first removing any one attached
		/// earlier; a failure to remove it is ignored. The main writer must already be set, since
		/// it is used without a check.
		/// </summary>
		public void AddSync(MSyncClass sync)
		{
			if (_synchronizer != null)
			{
				try
				{
					_mainWriter.PluginsRemove(_synchronizer);
				}
				catch
				{
					// ignored
				}
			}
			_synchronizer = sync;
			_mainWriter.PluginsAdd(_synchronizer, 0);
		}

		public string CheckWriterName()
		{
			return DestinationPath.Text.Trim();
		}

		#endregion ExternalMs

		#region Checks MultiCapturing

		private void FastTranscodingBox_OnClick(object sender, RoutedEventArgs e)
		{
			
		}

		/// <summary>
		/// Switches to multi-capturing. The main writer is stopped, a one-second refresh timer and
		/// a new synchronizer are created (with EnableBreaksControl(0)), the first extra writer is
		/// added in the background and the multi-capturing grid is shown. The timer is started only
		/// by StartAll_OnClick.
		/// </summary>
		private void MultiCapturing_OnClick(object sender, RoutedEventArgs e)
		{
			CaptureStop_Click(null, null);
			multiTimer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, 1)};
			multiTimer.Tick += multiTimer_Tick;
			synchronizer = new MSyncClass();
			synchronizer.EnableBreaksControl(0);
			AddSimpleWriter_OnClick(null,null);
			MultiCapturingGrid.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Refreshes the displayed state of each extra writer; every child of StackWriters is cast
		/// to SimpleWriter.
		/// </summary>
		void multiTimer_Tick(object sender, EventArgs e)
		{
			
			foreach (SimpleWriter item in StackWriters.Children)
			{
				item.UpdateState();
			}
		}

		/// <summary>
		/// Leaves multi-capturing. Each extra writer is closed and its COM object released, the
		/// timer is disabled and the synchronizer count is set to 0. The panel is then emptied and
		/// the main controls re-enabled.
		/// </summary>
		private void BackToNormal_OnClick(object sender, RoutedEventArgs e)
		{
			synchronizer.SkipFrames(1);
			foreach (SimpleWriter simpleWriter in StackWriters.Children)
			{
				simpleWriter.SampleWriter.ObjectClose();
				if (Marshal.IsComObject(simpleWriter.SampleWriter)) Marshal.ReleaseComObject(simpleWriter.SampleWriter);
			}
			multiTimer.IsEnabled = false;
			synchronizer.SyncSetCount(0);
			StackWriters.Children.Clear();
			ControlsStack.IsEnabled = true;
			MultiCapturingGrid.Visibility = Visibility.Collapsed;

		}

		/// <summary>
		/// Writer creation runs on its own thread; this catch covers only the thread start, and
		/// errors inside are handled by InitSimpleWriter.
		/// </summary>
		private void AddSimpleWriter_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				
				new Thread(InitSimpleWriter) { Name = "InitSimpleWriter" }.Start();
			}
			catch (Exception)
			{
				CustomMessage.Display(Properties.Resources.CantNewWriter, Window.GetWindow(this));
			}
		}

		/// <summary>
		/// Closes, releases and removes the most recently added writer; nothing happens when the
		/// stack is empty.
		/// </summary>
		private void RemoveSimpleWriter_OnClick(object sender, RoutedEventArgs e)
		{
			if(StackWriters.Children.Count>0)
			{
				((SimpleWriter)StackWriters.Children[StackWriters.Children.Count - 1]).SampleWriter.ObjectClose();
				if (Marshal.IsComObject(((SimpleWriter)StackWriters.Children[StackWriters.Children.Count - 1]).SampleWriter)) Marshal.ReleaseComObject(((SimpleWriter)StackWriters.Children[StackWriters.Children.Count - 1]).SampleWriter);
				StackWriters.Children.RemoveAt(StackWriters.Children.Count-1);
			}
		}

        /// <summary>
        /// Runs on a worker thread. After two seconds it reads the writer's file name and, if that
        /// file exists, lists it with duration "REC" and length 0, replacing the first entry with
        /// the same path. The list is changed on the UI thread through Dispatcher.Invoke. A missing
        /// file adds nothing, and the file-close handling later replaces the entry by path with the
        /// real duration.
        /// </summary>
        private void addPwrItem(MWriterClass writer)
        {
            Thread.Sleep(2000);
            string path;
            writer.WriterNameGet(out path);
            string formattedDuration = "REC";
            GeneralControl.CapturedItems newItem = null;
            try
            {
                var fileInfo = new FileInfo(path);
                if (fileInfo.Exists)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        newItem = new GeneralControl.CapturedItems
                        {
                            FullPath = fileInfo.FullName,
                            FileName = GeneralControl.Truncate(fileInfo.Name, 50),
                            Duration = formattedDuration,
                            Lenght = 0
                        };
                        bool isListed = false;
                        var toDelete = new GeneralControl.CapturedItems();
                        foreach (GeneralControl.CapturedItems item in _capturedList.Where(captured => captured.FullPath == newItem.FullPath))
                        {
                            isListed = true;
                            toDelete = item;
                            break;
                        }
                        if (isListed)
                        {
                            _capturedList.Remove(toDelete);
                        }
                        _capturedList.Add(newItem);
                    }));

                }
            }
            catch
            {
            }
        }

		/// <summary>
		/// Creates one extra writer on a worker thread while a wait cursor is shown. It calls
		/// EnablePTSGeneration(0), sets the file and jump retry counts and delays, calls
		/// EnableAV(1, 1) and attaches the shared synchronizer as a plugin. The SimpleWriter view
		/// is built and added on the UI thread. Any failure shows CantNewWriter, and the previous
		/// cursor is restored either way.
		/// </summary>
		void InitSimpleWriter()
		{
			Cursor preCursor = null;
			Dispatcher.Invoke(new Action(() => { preCursor = Cursor; Cursor = Cursors.Wait;}));

			try
			{
				MWriterClass newWriterClass = new MWriterClass();
				newWriterClass.EnablePTSGeneration(0);
				newWriterClass.PropsSet("fileMaxRetryCount", "30");
				newWriterClass.PropsSet("fileRetryDelay", "6");
				newWriterClass.PropsSet("jumpMaxRetryCount", "120");
				newWriterClass.PropsSet("jumpRetryDelay", "6");
				newWriterClass.EnableAV(1, 1);
				newWriterClass.PluginsAdd(synchronizer, 0);

				SimpleWriter newSimpleWriter = null;
				Dispatcher.Invoke(new Action(() =>
				{
					newSimpleWriter = new SimpleWriter {Width = 280, Margin = new Thickness(2)};
					newSimpleWriter.SetControlledObject(newWriterClass);
					StackWriters.Children.Add(newSimpleWriter);
				}));
			}
			catch (Exception)
			{
				Dispatcher.Invoke(new Action(() => { CustomMessage.Display(Properties.Resources.CantNewWriter, Window.GetWindow(this)); }));
			}
			Dispatcher.Invoke(new Action(() => { Cursor = preCursor; }));

		}

		/// <summary>
		/// Starts every extra writer together. Each writer needs a non-empty, unique file name,
		/// otherwise a message is shown and nothing starts. The synchronizer count is set to the
		/// writer count, and SkipFrames(1) stays set while the writers start one by one, then is
		/// cleared with SkipFrames(0). Each file is queued for the captured list, the refresh timer
		/// starts, and the main controls and the back button are disabled.
		/// </summary>
		private void StartAll_OnClick(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(StartCaptureControlEvent));
			if (StackWriters.Children.Cast<SimpleWriter>().Select(simple => simple.GetName()).Any(string.IsNullOrEmpty))
			{
				CustomMessage.Display(Properties.Resources.MultiNoDest, Window.GetWindow(this));
				return;
			}
			var names = new List<string>();
			foreach (SimpleWriter simple in StackWriters.Children)
			{
				if (names.Contains(simple.GetName()))
				{
					CustomMessage.Display(Properties.Resources.MultiSameDest, Window.GetWindow(this));
					return;
				}
				names.Add(simple.GetName());
			}
			names.Clear();
			synchronizer.SyncSetCount(StackWriters.Children.Count);
			synchronizer.SkipFrames(1);
			foreach (SimpleWriter simple in StackWriters.Children)
			{
				CheckConfiguration(simple.GetConfig());
				simple.SampleWriter.WriterNameSet(simple.GetName(), simple.GetConfig());
				simple.SampleWriter.ObjectStart(_mainObject);
                // Since C# 5 each foreach iteration has its own simple variable, so every thread
                // gets its own writer.
                var thread = new Thread(() =>
                {
                    addPwrItem(simple.SampleWriter);
                })
                {
                    Name = "addPwrItem"
                };
                thread.Start();
			}
			synchronizer.SkipFrames(0);
			multiTimer_Tick(null, null);
			multiTimer.Start();
			ControlsStack.IsEnabled = false;
			BackToNormal.IsEnabled = false;
		}

        private void CheckConfiguration(string config)
        {
        }

        /// <summary>
        /// Ends a multi-capture. The source is closed first, then each writer. Each writer's file
        /// is listed with its stat::last::video_time duration and passed to PostCapturedActions on
        /// its own thread. Afterwards the synchronizer count is reset and the timer is stopped
        /// after one last refresh. The synchronizer is then removed from each writer, ignoring
        /// errors, the source is restarted and the controls are re-enabled.
        /// </summary>
        private void CloseAll_OnClick(object sender, RoutedEventArgs e)
		{
			((IMObject)_mainObject).ObjectClose();
			synchronizer.SkipFrames(1);
			foreach (SimpleWriter simple in StackWriters.Children)

			{
				simple.SampleWriter.ObjectClose();
			}
		    foreach (SimpleWriter simple in StackWriters.Children)
		    {

		        // writerName is declared inside the loop, so each thread's closure keeps its own
		        // file name.
		        string writerName;
		        simple.SampleWriter.WriterNameGet(out writerName);
		        StartTimeDurCheckBox.IsChecked = false;
		        GeneralControl.CapturedItems newItem = null;
		        try
		        {
		            simple.SampleWriter.WriterNameGet(out writerName);
		            string outValue;
		            simple.SampleWriter.PropsGet("stat::last::video_time", out outValue);
		            // If the duration text cannot be parsed, the exception skips listing that
		            // file, but its post-capture action still runs with a null item.
		            double lenght = Convert.ToDouble(outValue, CultureInfo.InvariantCulture);
		            string formattedDuration = MHelpers.PosToReadableString(lenght);
		            var fileInfo = new FileInfo(writerName);

		            if (fileInfo.Exists)
		            {
		                newItem = new GeneralControl.CapturedItems
		                {
		                    FullPath = fileInfo.FullName,
		                    FileName = GeneralControl.Truncate(fileInfo.Name, 50),
		                    Duration = formattedDuration,
		                    Lenght = lenght
		                };
		                bool isListed = false;
		                var toDelete = new GeneralControl.CapturedItems();
                        foreach (GeneralControl.CapturedItems item in _capturedList.Where(captured => captured.FullPath == newItem.FullPath))
		                {
		                    isListed = true;
		                    toDelete = item;
		                    break;
		                }
		                if (isListed)
		                {
		                    _capturedList.Remove(toDelete);
		                }
		                _capturedList.Add(newItem);
		            }
                }
		        catch
		        {
		        }
                var thread = new Thread(() =>
                {
                    PostCapturedActions(writerName, newItem);
                })
                {
                    Name = "PostCapturedActions"
                };
                thread.Start();
		    }

		    synchronizer.SyncSetCount(0);
			multiTimer.Stop();
			multiTimer_Tick(null, null);

			foreach (SimpleWriter simple in StackWriters.Children)
			{
				try
				{
					simple.SampleWriter.PluginsRemove(synchronizer);
				}
				catch (Exception)
				{
					
				}
			}

			((IMObject)_mainObject).ObjectStart(null);
			ControlsStack.IsEnabled = true;
			BackToNormal.IsEnabled = true;
		}

	    /// <summary>
	    /// Moves or copies a finished file into ActionTarget, keeping its file name, according to
	    /// IsAction: "Move" or "Copy", and any other value does nothing. The target folder is
	    /// created when missing. Errors are shown through Dispatcher.Invoke because this runs on a
	    /// worker thread. On success the listed item's FullPath is pointed at the new location.
	    /// </summary>
	    private void PostCapturedActions(string writerName, GeneralControl.CapturedItems newItem)
	    {
	        if (MainWindow.MainSettings.IsAction == "Move")
	        {
	            string nameFromFile = "";
	            try
	            {
	                if (File.Exists(writerName))
	                {
	                    nameFromFile = Path.GetFileName(writerName);
	                }
	                // If the file does not exist there is no name; for Move this ends the method
	                // after the message.
	                if (string.IsNullOrEmpty(nameFromFile))
	                {
                        Dispatcher.Invoke(new Action(() => { CustomMessage.Display(Properties.Resources.MoveError, Window.GetWindow(this));}));
	                    return;
	                }
	            }
	            catch (Exception)
	            {
	                Dispatcher.Invoke(new Action(() => { CustomMessage.Display(Properties.Resources.MoveError, Window.GetWindow(this)); }));
	            }

	            try
	            {
	                if (!Directory.Exists(MainWindow.MainSettings.ActionTarget))
	                {
	                    Directory.CreateDirectory(MainWindow.MainSettings.ActionTarget);
	                }
	            }
	            catch (Exception)
	            {
	                Dispatcher.Invoke(new Action(() => { CustomMessage.Display(Properties.Resources.WrongDestination, Window.GetWindow(this)); }));
	            }

	            try
	            {
	                // File.Move fails if a file of that name already exists in the target, and
	                // CantAction is then shown; the Copy branch below passes overwrite as true.
	                File.Move(writerName, Path.Combine(MainWindow.MainSettings.ActionTarget, nameFromFile));
	                if (newItem != null)
	                {
	                    newItem.FullPath = Path.Combine(MainWindow.MainSettings.ActionTarget, nameFromFile);
	                }
	            }
	            catch (Exception)
	            {
	                Dispatcher.Invoke(new Action(() => { CustomMessage.Display(Properties.Resources.CantAction, Window.GetWindow(this)); }));
	            }
	        }

	        if (MainWindow.MainSettings.IsAction == "Copy")
	        {
	            string nameFromFile = "";
	            try
	            {
	                if (File.Exists(writerName))
	                {
	                    nameFromFile = Path.GetFileName(writerName);
	                }
	                // Unlike the Move branch, this branch does not return after the message.
	                if (string.IsNullOrEmpty(nameFromFile))
	                {
                        Dispatcher.Invoke(new Action(() => { CustomMessage.Display(Properties.Resources.MoveError, Window.GetWindow(this)); }));
	                }
	            }
	            catch (Exception)
	            {
                    Dispatcher.Invoke(new Action(() => { CustomMessage.Display(Properties.Resources.MoveError, Window.GetWindow(this)); }));
	            }

	            try
	            {
	                if (!Directory.Exists(MainWindow.MainSettings.ActionTarget))
	                {
	                    Directory.CreateDirectory(MainWindow.MainSettings.ActionTarget);
	                }
	            }
	            catch (Exception)
	            {
	                Dispatcher.Invoke(new Action(() => { CustomMessage.Display(Properties.Resources.WrongDestination, Window.GetWindow(this)); }));
	            }

	            try
	            {
	                File.Copy(writerName, Path.Combine(MainWindow.MainSettings.ActionTarget, nameFromFile), true);
	                if (newItem != null)
	                {
	                    newItem.FullPath = Path.Combine(MainWindow.MainSettings.ActionTarget, nameFromFile);
	                }
	            }
	            catch (Exception)
	            {
	                Dispatcher.Invoke(new Action(() => { CustomMessage.Display(Properties.Resources.CantAction, Window.GetWindow(this)); }));
	            }
	        }
	    }

		public string GetDestination()
		{
			return DestinationPath.Text.Trim();
		}

		/// <summary>
		/// True while the multi-capturing grid is shown, that is from MultiCapturing_OnClick until
		/// BackToNormal_OnClick.
		/// </summary>
		public bool CheckMultiCapturing()
		{
			return MultiCapturingGrid.Visibility != Visibility.Collapsed;
		}

		/// <summary>
		/// Starts the main writer directly with the current destination and configuration, without
		/// the destination check, the numbering or the fast-transcoding setup. It then does the
		/// same bookkeeping as a normal start: the list entry, isStarted, history and the status
		/// timer.
		/// </summary>
		public void SyncStartCapture()
		{
			_mainWriter.WriterNameSet(DestinationPath.Text, Configuration.Text);	
			_mainWriter.ObjectStart(_mainObject);
            var thread = new Thread(() =>
            {
                addPwrItem(_mainWriter);
            })
            {
                Name = "addPwrItem"
            };
            thread.Start();
			isStarted = true;
			FastTranscodingBox.IsEnabled = false;
			if (history.Count > 10)
				history.RemoveAt(0);
			bool isInHistory = false;
			foreach (string savedPath in history)
			{
				if (savedPath == DestinationPath.Text)
				{
					isInHistory = true;
				}
			}
			if (!isInHistory)
				history.Add(DestinationPath.Text);
			_writerStatusTimer.Start();
		}

		/// <summary>
		/// Stops both polling timers; multiTimer exists only after multi-capturing has been opened,
		/// hence its null check.
		/// </summary>
		public void StopTick()
		{
			if (multiTimer != null) 
				multiTimer.Stop();
			if (_writerStatusTimer != null) 
				_writerStatusTimer.Stop();
		}

		/// <summary>
		/// Detaches the given synchronizer from the main writer; any exception from the removal is
		/// ignored.
		/// </summary>
		public void RemoveSync(MSyncClass mObjSync)
		{
			try
			{
				_mainWriter.PluginsRemove(mObjSync);
			}
			catch (Exception)
			{
				
			}

		}

		#endregion ExternalMs




    }
}
