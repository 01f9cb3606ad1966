/*
 * A WPF window that edits the playback settings of one media file object: loop, crop, mirror,
 * aspect ratio, scaling, interlacing, rotation, tracks, transition, audio gain, behavior and
 * in/out points. The passed object is only read when the form opens. A second file object,
 * editedFile, opens the same file name and receives most changes at once so the preview shows
 * them, while the chosen values wait in string fields until ApplyAllSettings writes them back on
 * OK or on a confirmed close. Setup runs on a worker thread that sends every control update
 * through Dispatcher.Invoke, then starts a preview thread that pulls frames and shows their
 * timecode. Closing waits for setup to finish and for the preview thread to stop, pumping the
 * dispatcher meanwhile, and then closes the media objects on another thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;

namespace BrinoVio
{
	public partial class FormFileName
	{
		#region Поля

		/// <summary>
		/// Width of the grab zone on a crop rectangle edge, as a fraction of the preview size; on a
		/// 640-pixel-wide preview it is 6.4 pixels, and the snap distance used while moving is
		/// twice this.
		/// </summary>
		private const double MDblResizeBorderWidth = 0.01;

		/// <summary>
		/// The object being edited; its properties are read at setup and written only by
		/// ApplyAllSettings. In capture mode it is the same object as editedFile.
		/// </summary>
		private MPLATFORMLib.MFile _settingFile;

		/// <summary>
		/// Items for the track and program combo boxes; they are bound as ItemsSource and filled on
		/// the UI thread, so the boxes must be refreshed after adding.
		/// </summary>
		private readonly List<ComboBoxItem> programTracks = new List<ComboBoxItem>();
		private readonly List<ComboBoxItem> audioTracks = new List<ComboBoxItem>();
		private readonly List<ComboBoxItem> videoTracks = new List<ComboBoxItem>();

		/// <summary>
		/// Rows for the info tab, built by the recursive GetAllInfoProps walk and set to null when
		/// the media objects close.
		/// </summary>
		List<MyItem> propsList = new List<MyItem>();
		private MPLATFORMLib.IMSource previewSource = null;
		Thread thread;
		/// <summary>
		/// Cookie passed by reference to SourceFrameGetEx on each pull; reset to 0 when a pull
		/// throws.
		/// </summary>
		long previewCookie;
		/// <summary>
		/// Keeps the preview loop running; cleared by Window_Closing.
		/// </summary>
		bool IsThread;
		System.Windows.Media.Imaging.BitmapSource bmp;
		/// <summary>
		/// Set by the preview thread once its loop has ended; Window_Closing waits on it before
		/// closing the media objects.
		/// </summary>
		bool realClose = false;
		/// <summary>
		/// Set at the end of InitObjects; Window_Closing waits for it so that closing does not race
		/// the setup thread.
		/// </summary>
		bool keyThread = false;
		int garbageCounter = 0;

		/// <summary>
		/// Preview object that shows editedFile in PreviewPanel and takes the volume setting; the
		/// renderer sends editedFile to the device chosen in OutputBox.
		/// </summary>
		private MPLATFORMLib.MPreviewClass filePreview = null;
		private MPLATFORMLib.MRendererClass renderer = null;

		public bool isSubPlaylist = false;
		private bool _isChanged;

		/// <summary>
		/// Pending values for ApplyAllSettings, as the property strings to write; null or empty
		/// means the user did not touch that setting and the stored value is kept.
		/// </summary>
		private string LoopProperty;
		private string CropProperty;
		private string MirrorProperty;
		private string AspectRatioProperty;
		private string ScaleTypeProperty;
		private string InterlacingProperty;
		private string TsProgramProperty;
		private string AudioTrackProperty;
		private string VideoTrackProperty;

		private double shifting;
		private bool trueSeek = false;
		private bool CentralDrag = false;
		private double CentralDragLeft = 0;
		private bool isDragged = false;
		double startDragPos;
		private bool _mouseCaptured;

		/// <summary>
		/// Last in and out points taken from the range slider, in seconds.
		/// </summary>
		private double setInPoint;
		private double setOutPoint;
		private string setAspectRatio;
		private string setScaling;

		private string setInterlacing;
		private string setMirror;
		private string setCrop;
		/// <summary>
		/// Working object opened on the same file name; setters push values here at once so the
		/// preview reflects them, without touching _settingFile.
		/// </summary>
		private MPLATFORMLib.MFileClass editedFile;
		/// <summary>
		/// One-second timer that moves the playhead while playing.
		/// </summary>
		private DispatcherTimer playbackTimer;

		int previousLowerPosition = -1;
		int previousUpperPosition = -1;

		/// <summary>
		/// Pixels per second on the in/out slider; with a 618-pixel-wide slider and a 120-second
		/// file, (618 - 18) / 120 = 5.
		/// </summary>
		double pixel;
		/// <summary>
		/// File length in seconds, used to map mouse positions on the slider to times.
		/// </summary>
		private double duration;
		private string RotateProperty;
		private string ExternAudioProperty;
		private string TransitionProperty;
		private string TransitionTimeProperty;
		private string AudioGainProperty;
		public bool isCapturedFile = false;

		private bool isCentralDragging;
		private bool isDrawCrop;
		/// <summary>
		/// State of a crop rectangle drag: the mouse position and rectangle at press time, both as
		/// fractions of the preview size, and which edge, if any, is being resized.
		/// </summary>
		private Point _mPtMouseOriginal;
		private bool _mBResizingHor;
		private bool _mBResizingVert;
		private bool _mBTopBound;
		private bool _mBLeftBound;
		private bool _mBMoving;
		private System.Drawing.RectangleF _mRcOriginal;
		private bool isDrawRectCrop;
		/// <summary>
		/// Where a drawn crop started, in BackRectangle coordinates.
		/// </summary>
		private Point startPoint;
		private CropResizer _draggedElement;
		private bool _isLeftWidthChanged;
		private bool _isTopHeightChanged;
		#endregion

		public FormFileName()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Runs on the FilePreview thread: pulls frames from previewSource, shows each frame's
		/// timecode as HH:MM:SS:FF (for example 00:01:05:12) and releases the frame. A failed pull
		/// resets the cookie and retries; a null frame is skipped. When IsThread is cleared the
		/// loop ends and realClose is raised.
		/// </summary>
		private void WpfPreview()
		{
			while (IsThread)
			{
				MPLATFORMLib.MFrame bufFrame = null;

				try
				{
					if (previewSource != null)
					{
						previewSource.SourceFrameGetEx(ref previewCookie, -1, ref bufFrame, 0);
					}
				}
				catch
				{
					previewCookie = 0;
					continue;
				}

				if (bufFrame == null)
					continue;

				MPLATFORMLib.M_AV_PROPS avProps;
				bufFrame.FrameAVPropsGet(out avProps);

				MPLATFORMLib.M_TIME timecode;
				bufFrame.FrameTimeGet(out timecode);

				if (Timecode != null)
				{
					// The TextBlock belongs to the UI thread, so the text is set through a
					// synchronous Invoke; this is why Window_Closing must keep the dispatcher
					// pumping while it waits for the loop to end.
					Dispatcher.Invoke(DispatcherPriority.Normal, (Action) (() =>
					{
						Timecode.Text = timecode.tcFrame.nHours.ToString("D2") + ":" +
														timecode.tcFrame.nMinutes.ToString("D2") + ":" +
														timecode.tcFrame.nSeconds.ToString("D2") + ":" +
														timecode.tcFrame.nFrames.ToString("D2");
					}));
				}

				try
				{
					// Each pulled frame's COM reference is released before the next pull.
					Marshal.ReleaseComObject(bufFrame);
				}
				catch (Exception)
				{
					continue;
				}
			}

			realClose = true;
		}

		/// <summary>
		/// Entry point for an existing file object: stores it and runs InitObjects on a new thread
		/// so the window stays responsive while the file opens and the loading ring shows.
		/// </summary>
		public void SetControlledObject(MPLATFORMLib.MFile source)
		{
			_settingFile = source;

			var t = new Thread(InitObjects)
			{
				Name = "FormFileNameThreadStart"
			};
			t.Start();
		}

		/// <summary>
		/// Loads the form from _settingFile. Order matters: editedFile must exist before the Fill
		/// methods, since each pushes its stored value to it; the range handlers are detached while
		/// values are set so no seek or change mark occurs; _isChanged is cleared only after all
		/// Fill calls, because FillCrop calls SetCrop, which marks the form changed; and keyThread
		/// is raised last so Window_Closing can wait for the whole setup.
		/// </summary>
		void InitObjects()
		{
			Dispatcher.Invoke((Action)(() =>
			{
				MainGrid.Visibility = Visibility.Hidden;
				LoadingRing.Visibility = Visibility.Visible;
			}));

			// ApplyAllSettings skips track, program and external audio settings for sub-playlist
			// items, so their controls are disabled here.
			if (isSubPlaylist)
			{
				Dispatcher.Invoke((Action)(() =>
				{
					TsProgramBox.IsEnabled = false;
					VideoTrackBox.IsEnabled = false;
					AudioTrackBox.IsEnabled = false;
					ExternAudioBox.IsEnabled = false;
					BrowseForExternAudio.IsEnabled = false;
				}));
			}

			string name;
			_settingFile.FileNameGet(out name);

			string durat;
			_settingFile.PropsGet("file::info::duration", out durat);
			string durationAnswer;
			if (!string.IsNullOrEmpty(durat))
			{
				// The info value is parsed with the invariant culture, so a period is the decimal
				// mark. Example: 3725.5 seconds gives 01h:02m:05s:500ms; TimeSpan.Hours leaves out
				// whole days, so a length of 25 hours shows as 01h.
				duration = double.Parse(durat, CultureInfo.InvariantCulture);
				var span = TimeSpan.FromSeconds(duration);
				durationAnswer =
					string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms",
						span.Hours,
						span.Minutes,
						span.Seconds,
						span.Milliseconds);
			}
			else
			{
				durationAnswer = Properties.Resources.Notdefined;
			}

			string loop;
			_settingFile.PropsGet("loop", out loop);
			
			editedFile = new MPLATFORMLib.MFileClass();

			renderer = new MPLATFORMLib.MRendererClass();
			filePreview = new MPLATFORMLib.MPreviewClass();
			previewSource = editedFile;
			filePreview.PreviewEnable("", 1, 1);
			filePreview.ObjectStart(editedFile);
			

			// FileInOutGet overwrites duration with its third output; the label keeps the text
			// built from the info value above.
			_settingFile.FileInOutGet(out var inPnt, out var outPnt, out duration);

			string externAudio;
			_settingFile.PropsGet("file::external_audio", out externAudio);

			string audioGain;
			_settingFile.PropsGet("object::audio_gain", out audioGain);

			string transTime;
			_settingFile.PropsGet("transition_out::time", out transTime);

			Dispatcher.Invoke((Action)(() =>
			{
				// The preview panel handle is read on the UI thread, so the preview window is
				// attached inside this Invoke.
				filePreview.PreviewWindowSet("", PreviewPanel.Handle.ToInt32());

				playbackTimer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, 1)};
				playbackTimer.Tick += playbackTimer_Tick;

				PathToFileLabel.Content = name;
				DurationLabel.Content = durationAnswer;

				// Any nonempty value other than "0" and "false" counts as looping, so "1" and
				// "true" check the box and an empty value does not.
				LoopCheckBox.IsChecked = !string.IsNullOrEmpty(loop) && loop != "0" && loop != "false";

				InOutRange.UpperValueChanged -= InOutRange_UpperValueChanged;
				InOutRange.LowerValueChanged -= InOutRange_LowerValueChanged;
				InOutRange.LowerValue = inPnt;
				InOutRange.Maximum = duration;

				// An out point of 0 is treated as the end of the file, so the upper thumb starts
				// at the full duration.
				if (outPnt == 0)
					outPnt = duration;

				InOutRange.UpperValue = outPnt;

				setInPoint = inPnt;
				setOutPoint = outPnt;

				InOutRange.UpperValueChanged += InOutRange_UpperValueChanged;
				InOutRange.LowerValueChanged += InOutRange_LowerValueChanged;

				// The handler is detached while filling so loading the stored path neither marks
				// the form changed nor pushes it to editedFile.
				ExternAudioBox.TextChanged -= SetExternAudio;
				ExternAudioBox.Text = externAudio;
				ExternAudioBox.TextChanged += SetExternAudio;

				InPointMaskedTextBox.Text = MHelpers.PosToString(setInPoint);
				OutPoinMaskedTextBox.Text = MHelpers.PosToString(setOutPoint);

				AudioGainSlider.ValueChanged -= AudioGainSlider_OnValueChanged;
				// An empty or unparseable gain falls back to 0.
				if (string.IsNullOrEmpty(audioGain))
				{
					AudioGainSlider.Value = 0;
				}
				else
				{
					try
					{
						AudioGainSlider.Value = Convert.ToDouble(audioGain, CultureInfo.InvariantCulture);
					}
					catch (Exception)
					{
						AudioGainSlider.Value = 0;
					}
				}
				AudioGainSlider.ValueChanged += AudioGainSlider_OnValueChanged;

				TransitionTime.ValueChanged -= SetTransitionTime;
				if (string.IsNullOrEmpty(transTime))
					transTime = "0";
				// An empty time becomes "0"; the invariant culture means "1.5" is read as one and
				// a half.
				TransitionTime.Value = Convert.ToDecimal(transTime, CultureInfo.InvariantCulture);
				TransitionTime.ValueChanged += SetTransitionTime;
				
				VideoTrackBox.ItemsSource = videoTracks;
				AudioTrackBox.ItemsSource = audioTracks;
				TsProgramBox.ItemsSource = programTracks;
			}));

			// editedFile opens the same file name and is started and then paused before any
			// setting is pushed to it.
			editedFile.FileNameSet(name, "");

			editedFile.FilePlayStart();
			editedFile.FilePlayPause(0);

			// The info tree walk runs on its own thread; the list is handed to the view only after
			// the walk completes.
			new Thread(() =>
			{
				GetAllInfoProps("");
				Dispatcher.Invoke((Action)(() => { FileInfoView.ItemsSource = propsList; }));
			}) {Name = "GetInfo_Thread"}.Start();
			FillVideoTracks();
			FillBehaviorTypes();
			FillAudioTracks();
			FillTsPrograms();
			FillInterlace();
			FillScaleType();
			FillAspectRatio();
			FillMirror();
			FillCrop();
			FillTransitions();
			FillRotate();
			FillOutputBox();
			// editedFile always loops in the preview, whatever the saved loop setting; that
			// setting is kept in LoopProperty and applies only to _settingFile.
			editedFile.PropsSet("loop", "true");

			Dispatcher.Invoke((Action)(() =>
			{
				MainGrid.Visibility = Visibility.Visible;
				LoadingRing.Visibility = Visibility.Hidden;

				// Playhead scale: a 618-pixel slider minus 18 over 120 seconds gives 5 pixels per
				// second, so an in point of 10 s places the playhead at x = 50.
				double range = InOutRange.Maximum;
				double fPixels = InOutRange.ActualWidth - 18.0;

				pixel = fPixels / range;
				double x = pixel * InOutRange.LowerValue;

				Canvas.SetLeft(thumbPoint, x);
			}));

			_isChanged = false;

			IsThread = true;

			thread = new Thread(WpfPreview)
			{
				Name = "FilePreview",
				Priority = ThreadPriority.AboveNormal
			};
			thread.Start();

			keyThread = true;
		}

		/// <summary>
		/// Loads the behavior list and selects the item whose Tag names a property that
		/// _settingFile holds as "true" or "1"; item 0 stays selected when none match, and when
		/// several match the last one wins. The SelectionChanged handler is detached meanwhile so
		/// loading does not mark the form changed.
		/// </summary>
		private void FillBehaviorTypes()
		{
			BehaviorBox.SelectionChanged -= BehaviorBox_OnSelectionChanged;

			Dispatcher.Invoke((Action)(() =>
			{
				if (_settingFile == null)
					return;

				BehaviorBox.ItemsSource = StaticClass.BehaviorTypes;
				BehaviorBox.SelectedIndex = 0;
				
				for (var i = 1; i < BehaviorBox.Items.Count; i++)
				{
					string buf;
					_settingFile.PropsGet(((ComboBoxItem)BehaviorBox.Items[i]).Tag.ToString(), out buf);

					if (buf == "true" || buf == "1")
					{
						BehaviorBox.SelectedIndex = i;
						BehaviorProperty = ((ComboBoxItem)BehaviorBox.Items[i]).Tag.ToString();
					}
				}
			}));

			BehaviorBox.SelectionChanged += BehaviorBox_OnSelectionChanged;
		}

		/// <summary>
		/// Selects the transition whose Tag equals the stored transition_out::type, leaving no
		/// selection when nothing matches.
		/// </summary>
		private void FillTransitions()
		{
			TransitionBox.SelectionChanged -= SetTransition;

			var previousMode = "";
			if(_settingFile !=null)
				_settingFile.PropsGet("transition_out::type", out previousMode);

			Dispatcher.Invoke((Action)(() =>
			{
				TransitionBox.ItemsSource = StaticClass.TransitionList;
				foreach (ComboBoxItem item in TransitionBox.Items)
				{
					if (item.Tag.ToString() == previousMode)
					{
						TransitionBox.SelectedItem = item;
						break;
					}
				}
			}));

			TransitionBox.SelectionChanged += SetTransition;
		}

		/// <summary>
		/// Reads the crop as "left,top,right,bottom" integers, empty meaning "0,0,0,0", and sets it
		/// on editedFile. Example: "10,20,0,5" gives left 10, top 20, right 0 and bottom 5; a
		/// string with fewer parts leaves the remaining sides at 0.
		/// </summary>
		private void FillCrop()
		{
			var buf = "";
			if (_settingFile != null)
				_settingFile.PropsGet("object::crop", out buf);

			if (string.IsNullOrEmpty(buf))
				buf = "0,0,0,0";

			editedFile.PropsSet("object::crop", buf);

			var split = buf.Split(',');
			var crops = new[] {0, 0, 0, 0};
			for (var i = 0; i < split.Length; i++)
			{
				crops[i] = Convert.ToInt32(split[i], CultureInfo.InvariantCulture);
			}

			Dispatcher.Invoke((Action)(() =>
			{
				CropLeft.ValueChanged -= SetCrop;
				CropTop.ValueChanged -= SetCrop;
				CropRight.ValueChanged -= SetCrop;
				CropBottom.ValueChanged -= SetCrop;

				CropLeft.Value = crops[0];
				CropTop.Value = crops[1];
				CropRight.Value = crops[2];
				CropBottom.Value = crops[3];

				// Called by hand with the handlers detached so CropProperty and the preview are
				// set once for all four values; it also sets _isChanged, which InitObjects clears
				// afterwards.
				SetCrop(null, null);

				CropLeft.ValueChanged += SetCrop;
				CropTop.ValueChanged += SetCrop;
				CropRight.ValueChanged += SetCrop;
				CropBottom.ValueChanged += SetCrop;
			}));
		}

		/// <summary>
		/// Mirror, aspect ratio, scaling, rotation and interlacing follow one pattern: read the
		/// stored value (empty when unset), push it to editedFile, and select the combo item with
		/// the same Tag, leaving no selection when none matches.
		/// </summary>
		private void FillMirror()
		{
			var buf = "";
			if (_settingFile != null)
				_settingFile.PropsGet("object::mirror", out buf);

			if (string.IsNullOrEmpty(buf))
				buf = "";

			editedFile.PropsSet("object::mirror", buf);

			Dispatcher.Invoke((Action)(() =>
			{
				MirrorBox.SelectionChanged -= SetMirror;
				MirrorBox.ItemsSource = StaticClass.MirrorTypes;
				foreach (ComboBoxItem item in MirrorBox.Items)
				{
					if (item.Tag.ToString() == buf)
					{
						MirrorBox.SelectedItem = item;
						break;
					}
				}
				MirrorBox.SelectionChanged += SetMirror;
			}));
		}

		/// <summary>
		/// Same pattern as FillMirror, for file::aspect_ratio.
		/// </summary>
		private void FillAspectRatio()
		{
			AspectRatioBox.SelectionChanged -= SetAspectRatio;

			var previousMode = "";
			if (_settingFile != null)
				_settingFile.PropsGet("file::aspect_ratio", out previousMode);

			if (string.IsNullOrEmpty(previousMode))
				previousMode = "";

			editedFile.PropsSet("file::aspect_ratio", previousMode);

			Dispatcher.Invoke((Action)(() =>
			{
				AspectRatioBox.ItemsSource = StaticClass.AspectTypes;
				foreach (ComboBoxItem item in AspectRatioBox.Items)
				{
					if (item.Tag.ToString() == previousMode)
					{
						AspectRatioBox.SelectedItem = item;
						break;
					}
				}
			}));
			AspectRatioBox.SelectionChanged += SetAspectRatio;
		}

		/// <summary>
		/// Same pattern as FillMirror, for file::scale_type.
		/// </summary>
		private void FillScaleType()
		{
			ScaleTypeBox.SelectionChanged -= SetScaleType;

			var previousMode = "";
			if (_settingFile != null)
				_settingFile.PropsGet("file::scale_type", out previousMode);

			if (string.IsNullOrEmpty(previousMode))
				previousMode = "";

			editedFile.PropsSet("file::scale_type", previousMode);

			Dispatcher.Invoke((Action)(() =>
			{
				ScaleTypeBox.ItemsSource = StaticClass.ScalingTypes;
				foreach (ComboBoxItem item in ScaleTypeBox.Items)
				{
					if (item.Tag.ToString() == previousMode)
					{
						ScaleTypeBox.SelectedItem = item;
						break;
					}
				}
			}));

			ScaleTypeBox.SelectionChanged += SetScaleType;
		}

		/// <summary>
		/// Same pattern as FillMirror, for object::rotate.
		/// </summary>
		private void FillRotate()
		{
			RotateBox.SelectionChanged -= SetRotate;

			var previousMode = "";
			if (_settingFile != null)
				_settingFile.PropsGet("object::rotate", out previousMode);

			if (string.IsNullOrEmpty(previousMode))
				previousMode = "";

			editedFile.PropsSet("object::rotate", previousMode);

			Dispatcher.Invoke((Action)(() =>
			{
				RotateBox.ItemsSource = StaticClass.RotateTypes;
				foreach (ComboBoxItem item in RotateBox.Items)
				{
					if (item.Tag.ToString() == previousMode)
					{
						RotateBox.SelectedItem = item;
						break;
					}
				}
			}));

			RotateBox.SelectionChanged += SetRotate;
		}

		/// <summary>
		/// Same pattern as FillMirror, for file::interlace, with the match written as a LINQ
		/// filter; the loop takes only the first match.
		/// </summary>
		private void FillInterlace()
		{
			InterlacingBox.SelectionChanged -= SetInterlacing;

			var previousMode = "";
			if (_settingFile != null)
				_settingFile.PropsGet("file::interlace", out previousMode);

			if (string.IsNullOrEmpty(previousMode))
				previousMode = "";

			editedFile.PropsSet("file::interlace", previousMode);

			Dispatcher.Invoke((Action)(() =>
			{
				InterlacingBox.ItemsSource = StaticClass.InterlacingTypes;
				bool Predicate(ComboBoxItem itm) => itm.Tag.ToString() == previousMode;
				foreach (var item in InterlacingBox.Items.Cast<ComboBoxItem>().Where(Predicate))
				{
					InterlacingBox.SelectedItem = item;
					break;
				}
			}));

			InterlacingBox.SelectionChanged += SetInterlacing;
		}

		/// <summary>
		/// Builds one item per TS program reported in file::info::ts_programs, tagged 0 to count-1,
		/// plus a final item tagged -1; a count of 2 gives "#0", "#1" and the -1 item. A missing or
		/// unparseable count is treated as 0 and disables the box. The stored program is pushed to
		/// editedFile only when it is set and not "-1".
		/// </summary>
		private void FillTsPrograms()
		{
			TsProgramBox.SelectionChanged -= SetTsProgram;

			if (_settingFile != null)
			{
				string buf;
				_settingFile.PropsGet("file::info::ts_programs", out buf);

				string previous;
				_settingFile.PropsGet("file::ts_program", out previous);
				if (!string.IsNullOrEmpty(previous) && previous != "-1")
					editedFile.PropsSet("file::ts_program", previous);

				var count = 0;
				try
				{
					count = Convert.ToInt32(buf, CultureInfo.InvariantCulture);
				}
				catch
				{
				}

				if (count == 0)
				{
					Dispatcher.Invoke((Action)(() =>
					{
						TsProgramBox.IsEnabled = false;
					}));
				}
				else
				{
					for (var i = 0; i < count; i++)
					{
						ComboBoxItem item = null;
						// Dispatcher.Invoke is synchronous, so the lambda reads the loop variable
						// i before the loop advances it and each item gets its own number.
						Dispatcher.Invoke((Action)(() =>
						{
							item = new ComboBoxItem
							{
								Content = Properties.Resources.Program + " #" + i,
								Tag = i
							};
							programTracks.Add(item);
						}));
					}

					ComboBoxItem noTsItem = null;
					Dispatcher.Invoke((Action)(() =>
					{
						noTsItem = new ComboBoxItem
						{
							Content = Properties.Resources.Disableaudio,
							Tag = -1
						};
						programTracks.Add(noTsItem);
					}));

					// The lists are plain List objects, so the bound box is refreshed by hand
					// before the stored value is matched against the item tags as strings.
					Dispatcher.Invoke((Action)(() =>
					{
						TsProgramBox.Items.Refresh();
						foreach (ComboBoxItem item in TsProgramBox.Items.Cast<ComboBoxItem>().Where(item => item.Tag.ToString() == previous))
						{
							TsProgramBox.SelectedItem = item;
							break;
						}
					}));
				}
			}

			TsProgramBox.SelectionChanged += SetTsProgram;
		}

		/// <summary>
		/// Same as FillTsPrograms for audio tracks, except the stored track is always pushed to
		/// editedFile, empty when unset.
		/// </summary>
		private void FillAudioTracks()
		{
			AudioTrackBox.SelectionChanged -= SetAudioTrack;

			if (_settingFile != null)
			{
				string buf;
				_settingFile.PropsGet("file::info::audio_tracks", out buf);

				string previous;
				_settingFile.PropsGet("file::audio_track", out previous);

				if (string.IsNullOrEmpty(previous))
					previous = "";

				editedFile.PropsSet("file::audio_track", previous);

				var count = 0;
				try
				{
					count = Convert.ToInt32(buf, CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
				}

				if (count == 0)
				{
					Dispatcher.Invoke((Action)(() =>
					{
						AudioTrackBox.IsEnabled = false;
					}));
				}
				else
				{
					for (var i = 0; i < count; i++)
					{
						ComboBoxItem item = null;
						Dispatcher.Invoke((Action)(() =>
						{
							item = new ComboBoxItem
							{
								Content = Properties.Resources.AudioTrack + " #" + i,
								Tag = i
							};
							audioTracks.Add(item);
						}));
					}

					ComboBoxItem noAudioItem = null;
					Dispatcher.Invoke((Action)(() =>
					{
						noAudioItem = new ComboBoxItem()
						{
							Content = Properties.Resources.Disableaudio,
							Tag = -1
						};
						audioTracks.Add(noAudioItem);
					}));

					Dispatcher.Invoke((Action)(() =>
					{
						AudioTrackBox.Items.Refresh();
						foreach (ComboBoxItem item in AudioTrackBox.Items.Cast<ComboBoxItem>().Where(item => item.Tag.ToString() == previous))
						{
							AudioTrackBox.SelectedItem = item;
							break;
						}
					}));
				}
			}

			AudioTrackBox.SelectionChanged += SetAudioTrack;
		}

		/// <summary>
		/// Same pattern as FillAudioTracks, for video tracks, with a -1 item for disabling video.
		/// </summary>
		private void FillVideoTracks()
		{
			VideoTrackBox.SelectionChanged -= SetVideoTrack;

			string buf;
			_settingFile.PropsGet("file::info::video_tracks", out buf);

			string previous;
			_settingFile.PropsGet("file::video_track", out previous);

			if (string.IsNullOrEmpty(previous))
				previous = "";

			editedFile.PropsSet("file::video_track", previous);

			var count = 0;
			try
			{
				count = Convert.ToInt32(buf, CultureInfo.InvariantCulture);
			}
			catch
			{
			}

			if (count == 0)
			{
				Dispatcher.Invoke((Action)(() =>
				{
					VideoTrackBox.IsEnabled = false;
				}));
			}
			else
			{
				for (var i = 0; i < count; i++)
				{
					ComboBoxItem item = null;
					Dispatcher.Invoke((Action)(() =>
					{
						item = new ComboBoxItem
						{
							Content = Properties.Resources.VideoTrack + " #" + i,
							Tag = i
						};
						videoTracks.Add(item);
					}));
				}

				ComboBoxItem noVideoItem = null;
				Dispatcher.Invoke((Action)(() =>
				{
					noVideoItem = new ComboBoxItem
					{
						Content = Properties.Resources.Disablevideo,
						Tag = -1
					};
					videoTracks.Add(noVideoItem);
				}));

				Dispatcher.Invoke((Action)(() =>
				{
					VideoTrackBox.Items.Refresh();
					foreach (ComboBoxItem item in VideoTrackBox.Items.Cast<ComboBoxItem>().Where(item => item.Tag.ToString() == previous))
					{
						VideoTrackBox.SelectedItem = item;
						break;
					}
				}));
			}

			VideoTrackBox.SelectionChanged += SetVideoTrack;
		}

		/// <summary>
		/// One name/value row of the info tab.
		/// </summary>
		public class MyItem
		{
			public string Value { get; set; }

			public string Name { get; set; }
		}

		/// <summary>
		/// Maps a path relative to the info node to a full property name: "" gives "file::info" and
		/// "video" gives "file::info::video".
		/// </summary>
		private string FullNodeName(string sNamePart)
		{
			return sNamePart == "" ? "file::info" + sNamePart : "file::info::" + sNamePart;
		}

		/// <summary>
		/// Walks the info tree depth first, adding a row for every leaf and for every inner node
		/// that has a value, then descending into it. Names are built relative to file::info, so a
		/// child "width" of "video" becomes "video::width". Any exception ends the walk and hides
		/// the info tab; rows added before it remain.
		/// </summary>
		private void GetAllInfoProps(string sParent)
		{
			// назначим текущему измерению список элементов и цифру элементов в списке
			var sFullNodeName = FullNodeName(sParent);

			try
			{
				_settingFile.PropsGetCount(sFullNodeName, out var cnt);

				for (var i = 0; i < cnt; i++)
				{
					// назначим текущему элементу название
					_settingFile.PropsGetByIndex(FullNodeName(sParent), i, out var NodeName, out var NodeValue,
						out var NodeChildCount);

					// если элемента не является последним и состоит из измерений, то требуется пройтись
					// ф-ция для передачи подмножества чле-в по поиску пар "имя-значение"
					var sNodeName = sParent.Length > 0 ? (sParent + "::") + NodeName : NodeName;
					// если текущий элемент не является последним, то вызываем ф-цию GetAllInfoProps ещё раз с параметрами этого элемента
					if (NodeChildCount != 0)
					{
						if (!string.IsNullOrEmpty(NodeValue))
						{
							propsList.Add(new MyItem
							{
								Value = NodeValue,
								Name = sNodeName.Replace("file::info", "")
							});
						}

						GetAllInfoProps(sNodeName);
					}

					else
						propsList.Add(new MyItem
						{
							Value = NodeValue,
							Name = sNodeName.Replace("file::info", "")
						});
				}
			}

			catch (Exception)
			{
				// The walk can run on a worker thread, so the tab is hidden through the
				// dispatcher.
				Dispatcher.Invoke((Action)(() =>
				{
					InfoTabItem.Visibility = Visibility.Hidden;
				}));
			}
		}

		/// <summary>
		/// Places the window 45 and 60 pixels right and down from its owner, then pulls it back
		/// inside the virtual screen. Example: owner left 1900, width 600, screen width 1920 gives
		/// 1945, which is past the edge, so Left becomes 1320.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Left = Owner.Left + 45;
			Top = Owner.Top + 60;

			if (Left <= SystemParameters.VirtualScreenLeft - Width)
				Left = 0;

			if (Top <= SystemParameters.VirtualScreenTop - Height)
				Top = 0;

			if (Left + Width >= SystemParameters.VirtualScreenWidth)
				Left = SystemParameters.VirtualScreenWidth - Width;

			if (Top + Height >= SystemParameters.VirtualScreenHeight)
				Top = SystemParameters.VirtualScreenHeight - Height; 
		}

		/// <summary>
		/// Starts rendering editedFile to the output chosen in OutputBox. A running renderer is
		/// closed first, with a 500 ms wait before reuse. Index 0 and -1 start nothing, so choosing
		/// index 0 only stops output. If the device fails to start the user is told and the box
		/// goes back to index 0, which reenters this handler and leaves the renderer closed.
		/// </summary>
		private void SetPreviewDevice(object sender, SelectionChangedEventArgs e)
		{
			{
				renderer.ObjectStateGet(out var state);
				if (state == MPLATFORMLib.eMState.eMS_Running)
				{
					renderer.ObjectClose();
					Thread.Sleep(500);
				}
			}

			if (OutputBox.SelectedIndex > 0)
			{
				renderer.DeviceSet("renderer", OutputBox.SelectedValue.ToString(), "");
				try
				{
					renderer.ObjectStart(editedFile);
				}
				catch (Exception)
				{
					CustomMessage.Display(Properties.Resources.DeviceStartError, GetWindow(this));
					OutputBox.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// First waits until InitObjects has finished; capture mode does its setup on the UI thread
		/// and skips the wait. The loop runs queued dispatcher work, without which the setup
		/// thread's Dispatcher.Invoke calls could not complete. For unsaved edits, OK applies them
		/// on a worker thread, Cancel aborts the close, and any other answer closes without
		/// applying.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			while (!keyThread && !isCapturedFile)
			{
				Dispatcher.Invoke(DispatcherPriority.Background, (Action) (() => { }));
			}

			if (_isChanged && !isCapturedFile)
			{
				var result = CustomMessage.Display(
					Properties.Resources.SaveChangesForFile,
					Properties.Resources.RUSure, GetWindow(this));
				if (result == MessageBoxResult.OK)
				{
					var applyThread = new Thread(ApplyAllSettings)
					{
						Name = "Apply File Settings"
					};
					applyThread.Start();
				}
				else if (result == MessageBoxResult.Cancel)
				{
					e.Cancel = true;
					return;
				}
			}

			// Stops the timer and the preview loop, then pumps the dispatcher until the preview
			// thread reports it has left its loop, since its last timecode Invoke needs the UI
			// thread; only then are the media objects closed, on another thread.
			playbackTimer.IsEnabled = false;
			IsThread = false;

			realClose = false;
			while (!realClose)
			{
				Dispatcher.Invoke(DispatcherPriority.Background, (Action) (() => { }));
			}

			var th = new Thread(CloseFileBody);
			th.Start();
		}

		/// <summary>
		/// Shuts down renderer, file and preview in that order on a background thread; the first
		/// three calls are each wrapped so a failure does not stop the next one.
		/// </summary>
		private void CloseFileBody()
		{
			try
			{
				renderer?.ObjectClose();
			}
			catch (Exception)
			{
			}

			try
			{
				editedFile?.FilePlayStop(0);
			}
			catch
			{
			}
			
			try
			{
				editedFile?.ObjectClose();
			}
			catch
			{
			}

			filePreview?.ObjectClose();

			propsList = null;
		}

		/// <summary>
		/// Writes the pending values to _settingFile. A setting is written only when its field is
		/// nonempty, so untouched settings keep their stored values; the external audio path is
		/// written whenever it is non-null, so clearing the text clears it. Track, program and
		/// external audio are skipped for sub-playlist items.
		/// </summary>
		private void ApplyAllSettings()
		{
			if (!string.IsNullOrEmpty(LoopProperty))
				_settingFile.PropsSet("loop", LoopProperty);

			if (!isSubPlaylist)
			{
				if (!string.IsNullOrEmpty(AudioTrackProperty))
				{
					try
					{
						_settingFile.PropsSet("file::audio_track", AudioTrackProperty);
					}
					catch
					{}

				}
				if (!string.IsNullOrEmpty(TsProgramProperty))
				{
					try
					{
						_settingFile.PropsSet("file::ts_program", TsProgramProperty);
					}
					catch
					{ }
				}
				if (!string.IsNullOrEmpty(VideoTrackProperty))
				{
					try
					{
						_settingFile.PropsSet("file::video_track", VideoTrackProperty);
					}
					catch
					{ }
				}
				if (ExternAudioProperty != null)
				{
					_settingFile.PropsSet("file::external_audio", ExternAudioProperty);
				}
			}

			if (!string.IsNullOrEmpty(AudioGainProperty))
				_settingFile.PropsSet("object::audio_gain", AudioGainProperty);

			if (!string.IsNullOrEmpty(CropProperty))
				_settingFile.PropsSet("object::crop", CropProperty);
			if (!string.IsNullOrEmpty(MirrorProperty))
				_settingFile.PropsSet("object::mirror", MirrorProperty);
			if (!string.IsNullOrEmpty(AspectRatioProperty))
				_settingFile.PropsSet("file::aspect_ratio", AspectRatioProperty);
			if (!string.IsNullOrEmpty(ScaleTypeProperty))
				_settingFile.PropsSet("file::scale_type", ScaleTypeProperty);
			if (!string.IsNullOrEmpty(InterlacingProperty))
				_settingFile.PropsSet("file::interlace", InterlacingProperty);
			if (!string.IsNullOrEmpty(RotateProperty))
				_settingFile.PropsSet("object::rotate", RotateProperty);
			
			if (!string.IsNullOrEmpty(TransitionProperty))
				_settingFile.PropsSet("transition_out::type", TransitionProperty);
			if (!string.IsNullOrEmpty(TransitionTimeProperty))
				_settingFile.PropsSet("transition_out::time", TransitionTimeProperty);
			
			// The four pause/stop keys are emptied first and then the property named by the
			// selected behavior tag is set to "true", so an earlier behavior choice does not stay
			// set.
			_settingFile.PropsSet("pause_in", "");
			_settingFile.PropsSet("pause_out", "");
			_settingFile.PropsSet("stop_in", "");
			_settingFile.PropsSet("stop_out", "");
			
			if (!string.IsNullOrEmpty(BehaviorProperty))
				_settingFile.PropsSet(BehaviorProperty, "true");

			var inPoint = 0.0;
			var outPoint = 0.0;

			// This method runs on a worker thread, so the slider values are read through the
			// dispatcher.
			Dispatcher.Invoke((Action)(() =>
			{
				inPoint = InOutRange.LowerValue;
				outPoint = InOutRange.UpperValue;
			}));

			_settingFile.FileInOutSet(inPoint, outPoint);

			_isChanged = false;
		}

		/// <summary>
		/// Only records the choice; editedFile keeps looping regardless.
		/// </summary>
		private void SetLoop(object sender, RoutedEventArgs e)
		{
			LoopProperty = LoopCheckBox.IsChecked != null && LoopCheckBox.IsChecked.Value ? "true" : "false";
			_isChanged = true;
		}

		/// <summary>
		/// Builds the crop string in left,top,right,bottom order, for example "10,0,10,0", and
		/// applies it to the preview at once.
		/// </summary>
		private void SetCrop(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			CropProperty = CropLeft.Value + "," + CropTop.Value + "," + CropRight.Value + "," + CropBottom.Value;
				editedFile.PropsSet("object::crop", CropProperty);

			_isChanged = true;
		}

		/// <summary>
		/// This and the other selection handlers below store the selected Tag as the pending value
		/// and push it to editedFile for the preview.
		/// </summary>
		private void SetMirror(object sender, SelectionChangedEventArgs e)
		{
			MirrorProperty = ((ComboBoxItem) MirrorBox.SelectedItem).Tag.ToString();

				editedFile.PropsSet("object::mirror", ((ComboBoxItem) MirrorBox.SelectedItem).Tag.ToString());

			_isChanged = true;
		}

		private void SetAspectRatio(object sender, SelectionChangedEventArgs e)
		{
			AspectRatioProperty = ((ComboBoxItem)AspectRatioBox.SelectedItem).Tag.ToString();

				editedFile.PropsSet("file::aspect_ratio", ((ComboBoxItem) AspectRatioBox.SelectedItem).Tag.ToString());

			_isChanged = true;
		}

		private void SetScaleType(object sender, SelectionChangedEventArgs e)
		{
			ScaleTypeProperty = ((ComboBoxItem)ScaleTypeBox.SelectedItem).Tag.ToString();

				editedFile.PropsSet("file::scale_type", ((ComboBoxItem) ScaleTypeBox.SelectedItem).Tag.ToString());

			_isChanged = true;
		}

		private void SetInterlacing(object sender, SelectionChangedEventArgs e)
		{
			InterlacingProperty = ((ComboBoxItem)InterlacingBox.SelectedItem).Tag.ToString();

				editedFile.PropsSet("file::interlace",((ComboBoxItem) InterlacingBox.SelectedItem).Tag.ToString());

			_isChanged = true;
		}

		private void SetTsProgram(object sender, SelectionChangedEventArgs e)
		{
			TsProgramProperty = ((ComboBoxItem)TsProgramBox.SelectedItem).Tag.ToString();

				editedFile.PropsSet("file::ts_program", ((ComboBoxItem) TsProgramBox.SelectedItem).Tag.ToString());

			_isChanged = true;
		}

		private void SetAudioTrack(object sender, SelectionChangedEventArgs e)
		{
			AudioTrackProperty = ((ComboBoxItem)AudioTrackBox.SelectedItem).Tag.ToString();

				editedFile.PropsSet("file::audio_track", ((ComboBoxItem) AudioTrackBox.SelectedItem).Tag.ToString());

			_isChanged = true;
		}

		private void SetVideoTrack(object sender, SelectionChangedEventArgs e)
		{
			VideoTrackProperty = ((ComboBoxItem)VideoTrackBox.SelectedItem).Tag.ToString();

				editedFile.PropsSet("file::video_track", ((ComboBoxItem) VideoTrackBox.SelectedItem).Tag.ToString());

			_isChanged = true;
		}

		/// <summary>
		/// Dragging the range between the thumbs: the playhead keeps its offset from the lower
		/// value, captured at drag start, and jumps to the upper value if it would pass the
		/// slider's right edge. Any movement clears trueSeek so DragCompleted does not treat the
		/// drag as a click. The seek time is the playhead position divided by pixels per second.
		/// </summary>
		private void InOutRange_CentralThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			if (e.HorizontalChange == 0.0)
				return;

			var point = InOutRange.LowerValue * pixel + CentralDragLeft;

			if (point > InOutRange.ActualWidth)
			{
				Canvas.SetLeft(thumbPoint, InOutRange.UpperValue * pixel);
			}
			else
			{
				Canvas.SetLeft(thumbPoint, InOutRange.LowerValue * pixel + CentralDragLeft);
			}

				editedFile.FilePosSet(Canvas.GetLeft(thumbPoint)/pixel, 0.0);
			trueSeek = false;
		}

		/// <summary>
		/// A drag with no movement is treated as a click: the mouse x is mapped to a time over the
		/// slider width minus 19. Example: width 619, x 300, duration 120 gives 300 / 600 * 120 =
		/// 60 s, and the playhead is drawn 5 pixels left of pixel * 60.
		/// </summary>
		private void InOutRange_CentralThumbDragCompleted(object sender, DragCompletedEventArgs e)
		{
			if (trueSeek)
			{
				var point = Mouse.GetPosition(InOutRange).X / (InOutRange.ActualWidth - 19) * duration;
				Canvas.SetLeft(thumbPoint, pixel * point - 5);

					editedFile.FilePosSet(point, 0);
			}

			CentralDrag = false;
			trueSeek = false;
		}

		private void InOutRange_CentralThumbDragStarted(object sender, DragStartedEventArgs e)
		{
			trueSeek = true;

			CentralDrag = true;

			// Offset in pixels of the playhead past the lower value; clamped to 0 so a playhead
			// left of the range starts at the lower value.
			CentralDragLeft = Canvas.GetLeft(thumbPoint) - InOutRange.LowerValue * pixel;

			if (CentralDragLeft < 0) CentralDragLeft = 0;
		}

		/// <summary>
		/// Left double-click sets the in point and right double-click sets the out point at the
		/// clicked time, using the full slider width: x 300 of 600 on a 120 s file gives 60 s. The
		/// in point is capped at the out point and the out point is floored at the in point.
		/// </summary>
		private void InOutRange_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var mousePos = e.GetPosition(InOutRange);
			var maxSliderPos = InOutRange.ActualWidth;
			var range = duration;
			var mousePosPercent = mousePos.X / maxSliderPos;
			var point = mousePosPercent * range;

			if (e.ChangedButton == MouseButton.Left)
			{
				if (point > InOutRange.UpperValue)
					point = InOutRange.UpperValue;

				InOutRange.LowerValue = point;
			}

			if (e.ChangedButton == MouseButton.Right)
			{
				if (point < InOutRange.LowerValue)
					point = InOutRange.LowerValue;

				InOutRange.UpperValue = point;
			}
		}

		// Движение ползунка вдоль Slider'а
		private void thumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			var posX = Canvas.GetLeft(thumbPoint);
			Canvas.SetLeft(thumbPoint, posX + e.HorizontalChange);
		}

		private void thumbPoint_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			isDragged = true;
			startDragPos = Canvas.GetLeft(thumbPoint);
		}

		/// <summary>
		/// The playhead seeks on release only if it moved since the press; ThumbPoint_OnMouseMove
		/// also seeks during the drag.
		/// </summary>
		private void thumbPoint_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var endDragPos = Canvas.GetLeft(thumbPoint);

			if (isDragged && (endDragPos != startDragPos))
			{
				var dragPosition = endDragPos/pixel;

					editedFile.FilePosSet(dragPosition, 0);
			}

			isDragged = false;
		}

		/// <summary>
		/// Moves the playhead to the current position. With IsPWR set it also re-reads the length,
		/// recomputes the scale with 19 pixels taken off the slider width and refreshes the
		/// duration label.
		/// </summary>
		private void playbackTimer_Tick(object sender, EventArgs e)
		{
			editedFile.FilePosGet(out var currentPos);

			if (IsPWR)
			{
				editedFile.FileInOutGet(out var _, out var _, out duration);
				InOutRange.Maximum = duration;

				var range = InOutRange.Maximum;

				var fPixels = InOutRange.ActualWidth - 19.0;

				pixel = fPixels / range;

				string durationAnswer;
				{
					var span = TimeSpan.FromSeconds(duration);
					durationAnswer =
						string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms",
							span.Hours,
							span.Minutes,
							span.Seconds,
							span.Milliseconds);
				}
				DurationLabel.Content = durationAnswer;
			}

			Canvas.SetLeft(thumbPoint, currentPos * pixel);
		}

		/// <summary>
		/// Clamps the current position into the in/out range before playing at rate 1: at 130 s
		/// with an out point of 100 s, playback starts from 100 s.
		/// </summary>
		private void PlayClick(object sender, RoutedEventArgs e)
		{
			editedFile.FilePosGet(out var position);

			if(position>InOutRange.UpperValue)
				editedFile.FilePosSet(InOutRange.UpperValue, 0);

			if(position< InOutRange.LowerValue)
				editedFile.FilePosSet(InOutRange.LowerValue, 0);

			editedFile.FileRateSet(1);
			editedFile.FilePlayStart();
			playbackTimer.Start();
		}

		/// <summary>
		/// One tick is run before stopping the timer so the playhead shows where playback paused.
		/// </summary>
		private void PauseClick(object sender, RoutedEventArgs e)
		{
			editedFile.FilePlayPause(0);
			playbackTimer_Tick(null, null);
			playbackTimer.Stop();
		}

		/// <summary>
		/// Each wheel step changes the volume by Delta / 12 using integer division, so a delta of
		/// 120 adds 10. The percentage becomes a gain of 20 * log10(percent / 100) dB: 50 gives
		/// about -6 dB and 0 gives the -90 floor. Scrolling also unmutes.
		/// </summary>
		private void Border_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			VolumeBar.Value += e.Delta / 12;

			var volume = VolumeBar.Value / 100.0;

			var dB = -90.0;
			try
			{
				if (volume > 0)
					dB = 20.0 * Math.Log10(volume);
			}
			catch (Exception)
			{
			}

			filePreview.PreviewAudioVolumeSet("", -1, dB);

			MuteUnmuteButton.IsChecked = false;
			MuteUnmuteButton_Click(null, null);
		}

		/// <summary>
		/// Sets the volume from the click's fraction of the bar width, unmutes, and tracks moves
		/// until MouseUp.
		/// </summary>
		private void VolumeBar_MouseDown(object sender, MouseButtonEventArgs e)
		{
			_mouseCaptured = true;
			var clickPoint = e.GetPosition(VolumeBar).X;
			var perc = clickPoint / VolumeBar.ActualWidth;

			VolumeBar.Value = perc * VolumeBar.Maximum;
			var dB = -90.0;
			try
			{
				if (perc > 0)
					dB = 20.0 * Math.Log10(perc);
			}
			catch
			{
			}

			filePreview.PreviewAudioVolumeSet("", -1, dB);

			MuteUnmuteButton.IsChecked = false;
			MuteUnmuteButton_Click(null, null);
		}

		private void VolumeBar_MouseUp(object sender, MouseButtonEventArgs e)
		{
			_mouseCaptured = false;
		}

		private void VolumeBar_MouseMove(object sender, MouseEventArgs e)
		{
			if (Mouse.LeftButton == MouseButtonState.Pressed && _mouseCaptured)
			{
				var clickPoint = e.GetPosition(VolumeBar).X;
				var perc = clickPoint/VolumeBar.ActualWidth;

				VolumeBar.Value = perc*VolumeBar.Maximum;

				var dB = -90.0;
				try
				{
					if (perc > 0)
						dB = 20.0*Math.Log10(perc);
				}
				catch
				{
				}

				filePreview.PreviewAudioVolumeSet("", -1, dB);
			}
		}

		/// <summary>
		/// Unmuted, the gain is derived from the bar value as in Border_MouseWheel; muted, it is
		/// forced to -90 and the bar dims.
		/// </summary>
		private void MuteUnmuteButton_Click(object sender, RoutedEventArgs e)
		{
			if (MuteUnmuteButton.IsChecked == false)
			{
				var dB = -90.0;
				try
				{
					if (VolumeBar.Value > 0)
						dB = 20.0 * Math.Log10(VolumeBar.Value / 100.0);
				}
				catch (Exception)
				{
				}

				filePreview.PreviewAudioVolumeSet("", -1, dB);

				VolumeBar.Opacity = 1.0;
			}
			else
			{
				filePreview.PreviewAudioVolumeSet("", -1, -90);

				VolumeBar.Opacity = .5;
			}
		}

		#region Обработка To/From и текстовых полей

		/// <summary>
		/// When the in point moves outside a central drag, the file seeks to it and the playhead
		/// follows; the text box shows the new in point. Every change marks the form changed.
		/// </summary>
		private void InOutRange_LowerValueChanged(object sender, MahApps.Metro.Controls.RangeParameterChangedEventArgs e)
		{
			setInPoint = InOutRange.LowerValue;
			setOutPoint = InOutRange.UpperValue;
			_isChanged = true;
			if (!CentralDrag)
			{
				editedFile.FilePosSet(setInPoint, 0);

				var x = pixel * InOutRange.LowerValue;

				Canvas.SetLeft(thumbPoint, x);
			}
			InPointMaskedTextBox.Text = MHelpers.PosToString(setInPoint);
		}

		/// <summary>
		/// Same for the out point; the playhead is drawn 5 pixels right of the out position.
		/// </summary>
		private void InOutRange_UpperValueChanged(object sender, MahApps.Metro.Controls.RangeParameterChangedEventArgs e)
		{
			setInPoint = InOutRange.LowerValue;
			setOutPoint = InOutRange.UpperValue;
			_isChanged = true;
			if (!CentralDrag)
			{
				editedFile.FilePosSet(setOutPoint, 0);

				var rightPos = pixel * InOutRange.UpperValue;

				Canvas.SetLeft(thumbPoint, rightPos + 5);
			}
			OutPoinMaskedTextBox.Text = MHelpers.PosToString(setOutPoint);
		}

		/// <summary>
		/// Reads both text boxes and writes them to the slider with its handlers detached, so no
		/// seek happens. The in point is capped at the out point, then the out point at the
		/// duration: an in point of 120 s with an out point of 90 s gives 90 s for both.
		/// </summary>
		private void SetInButtonClick(object sender, RoutedEventArgs e)
		{
			var inPoint = MHelpers.ParsePos(InPointMaskedTextBox.Text);
			var outPoint = MHelpers.ParsePos(OutPoinMaskedTextBox.Text);
			_isChanged = true;
			editedFile.FileInOutGet(out var fromInPos, out var fromOutPos, out var durt);
			if (inPoint > outPoint)
				inPoint = outPoint;

			if (outPoint > duration)
				outPoint = duration;

			InOutRange.UpperValueChanged -= InOutRange_UpperValueChanged;
			InOutRange.UpperValue = outPoint;
			InOutRange.UpperValueChanged += InOutRange_UpperValueChanged;
			InOutRange.LowerValueChanged -= InOutRange_LowerValueChanged;
			InOutRange.LowerValue = inPoint;
			InOutRange.LowerValueChanged += InOutRange_LowerValueChanged;
		}

		/// <summary>
		/// Does the same as SetInButtonClick; both text boxes are applied either way.
		/// </summary>
		private void SetOutButtonClick(object sender, RoutedEventArgs e)
		{
			var inPoint = MHelpers.ParsePos(InPointMaskedTextBox.Text);
			var outPoint = MHelpers.ParsePos(OutPoinMaskedTextBox.Text);
			_isChanged = true;
			editedFile.FileInOutGet(out var fromInPos, out var fromOutPos, out var durt);
			if (inPoint > outPoint)
				inPoint = outPoint;

			if (outPoint > duration)
				outPoint = duration;

			InOutRange.UpperValueChanged -= InOutRange_UpperValueChanged;
			InOutRange.UpperValue = outPoint;
			InOutRange.UpperValueChanged += InOutRange_UpperValueChanged;
			InOutRange.LowerValueChanged -= InOutRange_LowerValueChanged;
			InOutRange.LowerValue = inPoint;
			InOutRange.LowerValueChanged += InOutRange_LowerValueChanged;
		}

		/// <summary>
		/// Sets the rate to -1 before the pause call; FrameForwardClick uses +1.
		/// </summary>
		private void FrameBackClick(object sender, RoutedEventArgs e)
		{
			editedFile.FileRateSet(-1);
			editedFile.FilePlayPause(0);
		}

		private void FrameForwardClick(object sender, RoutedEventArgs e)
		{
			editedFile.FileRateSet(1);
			editedFile.FilePlayPause(0);
		}

		/// <summary>
		/// Copies the current position into the out box and applies both boxes; UseInClick does the
		/// same for the in point.
		/// </summary>
		private void UseOutClick(object sender, RoutedEventArgs e)
		{
			editedFile.FilePosGet(out var pos);
			OutPoinMaskedTextBox.Text = MHelpers.PosToString(pos);
			SetOutButtonClick(null, null);
		}

		private void UseInClick(object sender, RoutedEventArgs e)
		{
			editedFile.FilePosGet(out var pos);
			InPointMaskedTextBox.Text = MHelpers.PosToString(pos);
			SetInButtonClick(null, null);
		}

		#endregion

		/// <summary>
		/// A captured file closes without applying. Otherwise edits are applied on a worker thread
		/// and _isChanged is cleared before Close so Window_Closing does not ask again.
		/// </summary>
		private void OkClick(object sender, RoutedEventArgs e)
		{
			if (isCapturedFile)
			{
				Close();
				return;
			}

			if (_isChanged)
			{
				var applyThread = new Thread(ApplyAllSettings){Name = "ApplyFIleSettings"};
				applyThread.Start();
			}
			_isChanged = false;
			Close();
		}

		/// <summary>
		/// Clearing _isChanged makes Window_Closing skip the save prompt; the edits reached only
		/// editedFile, which is closed.
		/// </summary>
		private void CancelClick(object sender, RoutedEventArgs e)
		{
			_isChanged = false;
			Close();
		}

		private void SetRotate(object sender, SelectionChangedEventArgs e)
		{
			RotateProperty = ((ComboBoxItem) RotateBox.SelectedItem).Tag.ToString();

				editedFile.PropsSet("object::rotate", ((ComboBoxItem) RotateBox.SelectedItem).Tag.ToString());

			_isChanged = true;
		}

		/// <summary>
		/// Fires on every text change, including the one made by BrowseForExtAudio.
		/// </summary>
		private void SetExternAudio(object sender, TextChangedEventArgs e)
		{
			ExternAudioProperty = ExternAudioBox.Text;

				editedFile.PropsSet("file::external_audio", ExternAudioBox.Text);

			_isChanged = true;
		}

		private void BrowseForExtAudio(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog
			{
				Filter = "MP3 Files (*.mp3)|*.mp3",
				Multiselect = false,
				Title = Properties.Resources.Selectaudiofile
			};

			var promtUser = dialog.ShowDialog();

			if (promtUser == true)
				ExternAudioBox.Text = dialog.FileName;
		}

		/// <summary>
		/// Transition type and time are only stored for ApplyAllSettings; the preview does not
		/// receive them.
		/// </summary>
		private void SetTransition(object sender, SelectionChangedEventArgs e)
		{
			TransitionProperty = ((ComboBoxItem)TransitionBox.SelectedItem).Tag.ToString();
			_isChanged = true;
		}

		private void SetTransitionTime(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Stored with the invariant culture, so 1.5 is written as "1.5"; a null value leaves
			// the property null and unwritten.
			TransitionTimeProperty = TransitionTime.Value?.ToString(CultureInfo.InvariantCulture);
			_isChanged = true;
		}

		private void MetroWindow_Closed(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Grabs the current frame of editedFile, asks for a target file and saves the frame there;
		/// errors are shown in a message box and the frame is released whether or not it was saved.
		/// </summary>
		private void FrameCatch(object sender, RoutedEventArgs e)
		{
			editedFile.ObjectFrameGet(out var source, "");

			var dialog = new SaveFileDialog()
			{
				Title = Properties.Resources.FrameGrabTitle,
				Filter = "PNG files (*.png)|*.png|JPEG files|*.jpg;*.jpeg|BMP files|*.bmp|TIFF files|*.tiff",
			};

			var promtUser = dialog.ShowDialog();

			try
			{
				if (promtUser == true)
				{
					(source as MPLATFORMLib.IMFrame)?.FrameVideoSaveToFile(dialog.FileName);
				}
			}
			catch (Exception exc)
			{
				CustomMessage.Display(exc.Message, GetWindow(this));
			}
			finally
			{
				if (Marshal.IsComObject(source)) Marshal.ReleaseComObject(source);
			}
		}

		/// <summary>
		/// Toggles playback: pauses when editedFile reports running, plays otherwise.
		/// </summary>
		private void PlayPause(object sender, ExecutedRoutedEventArgs e)
		{
			editedFile.ObjectStateGet(out var state);
			if (state == MPLATFORMLib.eMState.eMS_Running)
			{
				PauseClick(null, null);
			}
			else
			{
				PlayClick(null, null);
			}
		}

		private void GoToInPoint(object sender, ExecutedRoutedEventArgs e)
		{
			var inpoint = InOutRange.LowerValue;
			editedFile.FilePosSet(inpoint, 0);
			Canvas.SetLeft(thumbPoint, inpoint*pixel);
		}

		private void GotoOutPoint(object sender, ExecutedRoutedEventArgs e)
		{
			var outpoint = InOutRange.UpperValue;
			editedFile.FilePosSet(outpoint, 0);
			Canvas.SetLeft(thumbPoint, outpoint * pixel);
		}

		/// <summary>
		/// Stores the gain with the invariant culture and pushes it to the preview.
		/// </summary>
		private void AudioGainSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			AudioGainProperty = AudioGainSlider.Value.ToString(CultureInfo.InvariantCulture);
				editedFile.PropsSet("object::audio_gain", AudioGainSlider.Value.ToString(CultureInfo.InvariantCulture));

			_isChanged = true;
		}

		/// <summary>
		/// Opens a file by path in capture mode, on the calling thread. The file object doubles as
		/// _settingFile, so the Fill methods read the file's own values and nothing is saved back:
		/// OkClick and Window_Closing skip applying when isCapturedFile is set. Loop and transition
		/// controls are disabled.
		/// </summary>
		public void SetControlledObjectCapture(string pathToFile)
		{
			isCapturedFile = true;
			PathToFileLabel.Content = pathToFile;

			editedFile = new MPLATFORMLib.MFileClass();
			renderer = new MPLATFORMLib.MRendererClass();
			filePreview = new MPLATFORMLib.MPreviewClass();
			previewSource = editedFile;
			filePreview.PreviewEnable("", 1, 0);

			playbackTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 1) };
			playbackTimer.Tick += playbackTimer_Tick;

			editedFile.FileNameSet(pathToFile, "");
			editedFile.FilePlayStart();
			editedFile.FileInOutGet(out var inPnt, out var outPnt, out duration);

			InOutRange.UpperValueChanged -= InOutRange_UpperValueChanged;
			InOutRange.LowerValueChanged -= InOutRange_LowerValueChanged;
			InOutRange.LowerValue = inPnt;
			InOutRange.Maximum = duration;

			if (outPnt == 0)
				outPnt = duration;

			InOutRange.UpperValue = outPnt;

			setInPoint = inPnt;
			setOutPoint = outPnt;
			string durat;
			// Once read, the info duration replaces the value from FileInOutGet.
			editedFile.PropsGet("file::info::duration", out durat);
			string durationAnswer;
			if (!string.IsNullOrEmpty(durat))
			{
				duration = double.Parse(durat, CultureInfo.InvariantCulture);
				var span = TimeSpan.FromSeconds(duration);
				durationAnswer =
					string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms",
						span.Hours,
						span.Minutes,
						span.Seconds,
						span.Milliseconds);
			}
			else
			{
				durationAnswer = Properties.Resources.Notdefined;
			}

			DurationLabel.Content = durationAnswer;
			LoopCheckBox.IsEnabled = false;
			InOutRange.UpperValueChanged += InOutRange_UpperValueChanged;
			InOutRange.LowerValueChanged += InOutRange_LowerValueChanged;

			_settingFile = editedFile;

			thread = new Thread(WpfPreview);
			IsThread = true;
			thread.Name = "FilePreview";
			thread.Priority = ThreadPriority.AboveNormal;
			thread.Start();

			editedFile.FilePlayPause(0);

			GetAllInfoProps("");
			FileInfoView.ItemsSource = propsList;
			
			FillVideoTracks();
			FillAudioTracks();
			FillTsPrograms();
			FillInterlace();
			FillScaleType();
			FillAspectRatio();
			FillMirror();
			FillCrop();
			FillTransitions();

			string audioGain;
			_settingFile.PropsGet("object::audio_gain", out audioGain);

			AudioGainSlider.ValueChanged -= AudioGainSlider_OnValueChanged;
			if (string.IsNullOrEmpty(audioGain))
			{
				AudioGainSlider.Value = 0;
			}
			else
			{
				try
				{
					AudioGainSlider.Value = Convert.ToDouble(audioGain, CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					AudioGainSlider.Value = 0;
				}
			}
			AudioGainSlider.ValueChanged += AudioGainSlider_OnValueChanged;

			TransitionBox.IsEnabled = false;
			TransitionTime.IsEnabled = false;
			FillRotate();

			FillBehaviorTypes();

			ExternAudioBox.TextChanged -= SetExternAudio;
			string buf;
			_settingFile.PropsGet("file::external_audio", out buf);
			ExternAudioBox.Text = buf;
			ExternAudioBox.TextChanged += SetExternAudio;

			editedFile.PropsSet("loop", "true");

			InPointMaskedTextBox.Text = MHelpers.PosToString(setInPoint);
			OutPoinMaskedTextBox.Text = MHelpers.PosToString(setOutPoint);

			FillOutputBox();
		}

		/// <summary>
		/// While the playhead is dragged, each move seeks to its position divided by pixels per
		/// second.
		/// </summary>
		private void ThumbPoint_OnMouseMove(object sender, MouseEventArgs e)
		{
			if (isDragged)
			{
				var posX = Canvas.GetLeft(thumbPoint);
				var dragPosition = posX / pixel;

				editedFile.FilePosSet(dragPosition, 0);
			}
		}

		/// <summary>
		/// A single click on the slider seeks to the clicked time, mapped as in
		/// InOutRange_CentralThumbDragCompleted.
		/// </summary>
		private void InOutRange_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			isCentralDragging = true;

			if (e.ClickCount == 1)
			{
				var point = e.GetPosition(InOutRange).X / (InOutRange.ActualWidth - 19) * duration;
				Canvas.SetLeft(thumbPoint, pixel * point - 5);

				editedFile.FilePosSet(point, 0);
			}
		}

		private void InOutRange_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			isCentralDragging = false;
		}
		
		private void InPointMaskedTextBox_OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				SetInButtonClick(null, null);
			}
		}

		private void OutPoinMaskedTextBox_OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				SetOutButtonClick(null, null);
			}
		}

		/// <summary>
		/// The toggle arms drawing a new crop with the next press on the preview;
		/// FormFileName_OnMouseUp turns it off again.
		/// </summary>
		private void DrawCropButton_OnClick(object sender, RoutedEventArgs e)
		{
			isDrawCrop = DrawCropButton.IsChecked != null && DrawCropButton.IsChecked.Value;
		}

		/// <summary>
		/// In draw mode the press fixes the start corner and sets a zero-size crop there: at x 100
		/// on a 640-pixel preview, left is 100 and right 540. Otherwise, if the crop rectangle is
		/// shown and the press hit a CropResizer, its rectangle and the mouse are recorded as
		/// fractions of the preview. Within 0.01 of the left, right, top or bottom edge, checked in
		/// that order, the press resizes that edge; elsewhere it moves the rectangle.
		/// </summary>
		private void FilePreviewElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (isDrawCrop)
			{
				startPoint = e.GetPosition(BackRectangle);
				isDrawRectCrop = true;

				CropLeft.Tag = (decimal)startPoint.X;

				CropLeft.Value = (int)startPoint.X;
				CropTop.Value = (int)startPoint.Y;
				CropRight.Value = (int)(BackRectangle.ActualWidth - startPoint.X);
				CropBottom.Value = (int)(BackRectangle.ActualHeight - startPoint.Y);
			}
			else
			{
				if (CropRectangle.Visibility != Visibility.Visible)
					return;

				_draggedElement = null;

				var hitTest = e.OriginalSource;

				var hit = hitTest as DependencyObject;

				var item = StaticClass.FindParent<CropResizer>(hit);

				if (item == null)
					return;

				_draggedElement = item;

				Panel.SetZIndex(_draggedElement, 15);

				try
				{
					var mX = e.GetPosition(BackRectangle).X / BackRectangle.ActualWidth;
					var mY = e.GetPosition(BackRectangle).Y / BackRectangle.ActualHeight;

					_mRcOriginal.X = (float)(_draggedElement.Margin.Left / BackRectangle.ActualWidth);
					_mRcOriginal.Y = (float)(_draggedElement.Margin.Top / BackRectangle.ActualHeight);
					_mRcOriginal.Width = (float)(_draggedElement.ActualWidth / BackRectangle.ActualWidth);
					_mRcOriginal.Height = (float)(_draggedElement.ActualHeight / BackRectangle.ActualHeight);

					_mPtMouseOriginal = new Point(mX, mY);

					if (Math.Abs(mX - _mRcOriginal.X) < MDblResizeBorderWidth)
					{
						Cursor = Cursors.SizeWE;
						_mBResizingHor = true;
						_mBLeftBound = true;
					}
					else if (Math.Abs(mX - _mRcOriginal.X - _mRcOriginal.Width) < MDblResizeBorderWidth)
					{
						Cursor = Cursors.SizeWE;
						_mBResizingHor = true;
					}
					else if (Math.Abs(mY - _mRcOriginal.Y) < MDblResizeBorderWidth)
					{
						Cursor = Cursors.SizeNS;
						_mBResizingVert = true;
						_mBTopBound = true;
					}
					else if (Math.Abs(mY - _mRcOriginal.Y - _mRcOriginal.Height) < MDblResizeBorderWidth)
					{
						Cursor = Cursors.SizeNS;
						_mBResizingVert = true;
					}
					else
					{
						Cursor = Cursors.Arrow;
						_mBMoving = true;
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// While drawing, the crop spans from the start corner to the mouse in any direction.
		/// Example on 640 by 360, start (100, 50), mouse (300, 200): left 100, top 50, width 200,
		/// height 150, so right 340 and bottom 160.
		/// </summary>
		private void FilePreviewElement_OnMouseMove(object sender, MouseEventArgs e)
		{
			if (isDrawRectCrop)
			{
				var pos = e.GetPosition(BackRectangle);
				var x = Math.Min(pos.X, startPoint.X);
				var y = Math.Min(pos.Y, startPoint.Y);
				var w = Math.Max(pos.X, startPoint.X) - x;
				var h = Math.Max(pos.Y, startPoint.Y) - y;

				CropLeft.Value = (int)x;
				CropTop.Value = (int)y;
				CropRight.Value = (int)(BackRectangle.ActualWidth - w - x);
				CropBottom.Value = (int)(BackRectangle.ActualHeight - h - y);
			}
			else
			{
				var mX = e.GetPosition(BackRectangle).X / BackRectangle.ActualWidth;
				var mY = e.GetPosition(BackRectangle).Y / BackRectangle.ActualHeight;
				var realX = e.GetPosition(BackRectangle).X;
				var realY = e.GetPosition(BackRectangle).Y;

				// A drag pressed within the outer 1% band of the preview is dropped.
				if (_draggedElement != null)
				{
					var xt = (int)(BackRectangle.ActualWidth * MDblResizeBorderWidth);
					var yt = (int)(BackRectangle.ActualHeight * MDblResizeBorderWidth);

					if (e.LeftButton == MouseButtonState.Pressed)
					{
						if (realX >= 0 && realX <= xt || realX >= BackRectangle.ActualWidth - xt && realX <= BackRectangle.ActualWidth ||
								realY >= 0 && realY <= yt || realY >= BackRectangle.ActualHeight - yt && realY <= BackRectangle.ActualHeight)
						{
							_draggedElement = null;
							_mBMoving = false;
							return;
						}
					}

					var target = _mRcOriginal;

					// Moving shifts the rectangle by the mouse delta and snaps an edge to the
					// preview border when within 0.02 of it.
					if (_mBMoving)
					{
						Cursor = Cursors.SizeAll;

						target.X += (float)mX - (float)_mPtMouseOriginal.X;
						if (Math.Abs(target.X) <= MDblResizeBorderWidth*2)
							target.X = 0F;
						if (Math.Abs(target.X + target.Width - 1F) <= MDblResizeBorderWidth*2)
							target.X = 1F - target.Width;

						target.Y += (float)mY - (float)_mPtMouseOriginal.Y;
						if (Math.Abs(target.Y) <= MDblResizeBorderWidth*2)
							target.Y = 0;
						if (Math.Abs(target.Y + target.Height - 1F) <= MDblResizeBorderWidth*2)
							target.Y = 1F - target.Height;
					}
					else
					{
						Cursor = Cursors.Arrow;
						var xp = _draggedElement.Margin.Left / BackRectangle.ActualWidth;
						var yp = _draggedElement.Margin.Top / BackRectangle.ActualHeight;
						var wp = _draggedElement.ActualWidth / BackRectangle.ActualWidth;
						var hp = _draggedElement.ActualHeight / BackRectangle.ActualHeight;

						// Resizing the left or top edge moves the origin and shrinks the size by
						// the same delta, so the opposite edge stays put; right and bottom edges
						// change only the size. The other axis is held at the element's current
						// values.
						if (_mBResizingHor)
						{
							Cursor = Cursors.SizeWE;

							if (_mBLeftBound)
							{
								target.X += (float)mX - (float)_mPtMouseOriginal.X;
								_isLeftWidthChanged = false;
								target.Width -= (float)mX - (float)_mPtMouseOriginal.X;
							}
							else
								target.Width += (float)mX - (float)_mPtMouseOriginal.X;

							target.Y = (float)yp;
							target.Height = (float)hp;
							wp = target.Width;
						}

						if (_mBResizingVert)
						{
							Cursor = Cursors.SizeNS;

							if (_mBTopBound)
							{
								target.Y += (float)mY - (float)_mPtMouseOriginal.Y;
								_isTopHeightChanged = false;
								target.Height -= (float)mY - (float)_mPtMouseOriginal.Y;
							}
							else
								target.Height += (float)mY - (float)_mPtMouseOriginal.Y;

							target.X = (float)xp;
							target.Width = (float)wp;
						}
					}

					// Fractions are turned back into margins, which become the crop values; for X
					// 0.1 and width 0.5 on 640 pixels, left is 64 and right 256. Negative margins
					// are clamped to 0, and nothing is set for a rectangle under one pixel.
					var width = target.Width * BackRectangle.ActualWidth;
					var height = target.Height * BackRectangle.ActualHeight;

					if (width >= 1 && height >= 1)
					{
						var margin = new Thickness(target.X * BackRectangle.ActualWidth, target.Y * BackRectangle.ActualHeight,
							BackRectangle.ActualWidth - (target.X * BackRectangle.ActualWidth) - width,
							BackRectangle.ActualHeight - height - (target.Y * BackRectangle.ActualHeight));

						if (margin.Left < 0)
							margin.Left = 0;
						if (margin.Top < 0)
							margin.Top = 0;
						if (margin.Bottom < 0)
							margin.Bottom = 0;
						if (margin.Right < 0)
							margin.Right = 0;

						CropLeft.Value = (int)margin.Left;
						CropTop.Value = (int)margin.Top;
						CropRight.Value = (int)margin.Right;
						CropBottom.Value = (int)margin.Bottom;
					}
				}
				else
				{
					// With no drag in progress, the cursor only hints which action a press would
					// start.
					var hitTest = e.OriginalSource;
					var hit = hitTest as DependencyObject;
					var item = StaticClass.FindParent<CropResizer>(hit);

					if (item != null)
					{
						try
						{
							var xp = item.Margin.Left / BackRectangle.ActualWidth;
							var yp = item.Margin.Top / BackRectangle.ActualHeight;
							var wp = item.ActualWidth / BackRectangle.ActualWidth;
							var hp = item.ActualHeight / BackRectangle.ActualHeight;

							if (Math.Abs(mX - xp) < MDblResizeBorderWidth || Math.Abs(mX - xp - wp) < MDblResizeBorderWidth)
								Cursor = Cursors.SizeWE;
							else if (Math.Abs(mY - yp) < MDblResizeBorderWidth || Math.Abs(mY - yp - hp) < MDblResizeBorderWidth)
								Cursor = Cursors.SizeNS;
							else
								Cursor = Cursors.Arrow;
						}
						catch
						{
						}
					}
					else
						Cursor = Cursors.Arrow;
				}
			}
		}

		private void FilePreviewElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Any mouse release on the window ends drawing and dragging and resets all drag flags.
		/// </summary>
		private void FormFileName_OnMouseUp(object sender, MouseButtonEventArgs e)
		{
			isDrawRectCrop = false;
			isDrawCrop = false;

			DrawCropButton.IsChecked = false;

			Cursor = Cursors.Arrow;
			_draggedElement = null;
			_isLeftWidthChanged = false;
			_isTopHeightChanged = false;
			_mBMoving = false;
			_mBResizingHor = false;
			_mBResizingVert = false;
			_mBLeftBound = false;
			_mBTopBound = false;
		}

		/// <summary>
		/// Zeroing the spinners fires SetCrop for each, so the preview crop is cleared too.
		/// </summary>
		private void ClearCropClick(object sender, RoutedEventArgs e)
		{
			CropLeft.Value = 0;
			CropTop.Value = 0;
			CropRight.Value = 0;
			CropBottom.Value = 0;
		}

		private void BehaviorBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			BehaviorProperty = ((ComboBoxItem)BehaviorBox.SelectedItem).Tag.ToString();
			_isChanged = true;
		}

		/// <summary>
		/// Selects the default renderer from the main settings and starts it by calling
		/// SetPreviewDevice directly, since its handler is detached while filling. If IndexOf gives
		/// -1, no output starts.
		/// </summary>
		void FillOutputBox()
		{
			OutputBox.SelectionChanged -= SetPreviewDevice;
			Dispatcher.Invoke((Action)(() =>
			{
				OutputBox.ItemsSource = MainWindow.OutpuRenderersList;
				try
				{
					OutputBox.SelectedIndex = MainWindow.OutpuRenderersList
						.IndexOf(MainWindow.MainSettings.DefaultRenderer);
					SetPreviewDevice(null, null);
				}
				catch (Exception)
				{
					OutputBox.SelectedIndex = 0;
				}
			}));
			OutputBox.SelectionChanged += SetPreviewDevice;
		}

		/// <summary>
		/// These preview handlers forward to the FilePreviewElement handlers.
		/// </summary>
		private void UIElement_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			FilePreviewElement_OnMouseLeftButtonDown(sender, e);
		}

		private void UIElement_OnPreviewMouseMove(object sender, MouseEventArgs e)
		{
			FilePreviewElement_OnMouseMove(sender, e);
		}

		private void UIElement_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			FilePreviewElement_OnMouseLeftButtonUp(sender, e);
		}
		
		/// <summary>
		/// When set, each timer tick re-reads the file length and rescales the slider.
		/// </summary>
		public bool IsPWR = false;
		private string BehaviorProperty;
	}
}
