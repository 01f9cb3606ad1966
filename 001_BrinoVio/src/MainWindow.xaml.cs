/*
 * Hosts the program's device tabs: each TabItem in the shared static _tabItems holds a
 * GeneralControl as Content and a SendedStructure of media objects as Tag, and a fixed "+" tab
 * always stays last. The constructor loads settings, culture and license state, then
 * LoadingMainWindow either rebuilds tabs from the LastTabs text blocks or opens a default device.
 * Each new tab gets its media objects prepared on the UI thread, and FillControl finishes the
 * setup on a worker thread that marshals back through the dispatcher. Every add or remove of a tab
 * re-runs licenseTimer_Tick and ReCalculateWidth. SyncStartStopMethod starts and stops capture
 * together on all running inputs through one MSyncClass. On closing, CollectSavedSettings writes
 * each tab as a line-ordered text block that LoadingMainWindow parses by position on the next
 * start.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using CGEditor;
using MahApps.Metro.Controls;
using MPLATFORMLib;
using Path = System.Windows.Shapes.Path;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using System.Globalization;
using System.Diagnostics;

namespace BrinoVio
{
	/// <summary>
	/// Клиентская логика взаимодействия для MainWindow.xaml
	/// </summary>
	public partial class MainWindow : MetroWindow
	{
		/// <summary>
		/// Carries the preview image and info text that GeneralControl.GetInformation returns;
		/// tttab_ToolTipOpening copies both into a ToolTipControl that becomes the tab's tooltip.
		/// </summary>
		public class ToolTipClass
		{
			public BitmapSource SourceImage { get; set; }
			public string SourceInfo { get; set; }
		}

		#region Variables
		//ObservableCollection-коллекция входных объектов
		public static ObservableCollection<TabItem> _tabItems;
		//int-счетчик добавленных в коллекцию входных объектов
		private int _tabCounter;
		//Tab item - последний таб, на который кликнул пользователь
		private TabItem _previousTab;
		//Tab item - таб, над которым вызвали тултип
		private TabItem _tab;
		//Таймер проверки реализации лицензии на входные объекты
		private DispatcherTimer licenseTimer;
		//Последний элемент коллекции - кнопка +
		private TabItem _tabAdd;
		//Таймер сбора ненужных данных для минимизации интерфейса
		private DispatcherTimer collectorTimer;
		//Настройки
		public static CryptedSettings MainSettings;
		//Список устройств вывода
		public static List<string> OutpuRenderersList;
		//Структура для загрузки имен устройств
		public static List<string> InputDevicesList;
		//Иконка кнопки добавления таба
		private Path path;
		/// <summary>
		/// Created in Window_Loaded, once tabDynamic exists and has been laid out.
		/// </summary>
		private TabControlDragDropManager manager;
		/// <summary>
		/// Set by ShowMultiview. While it is non-null, disk-full errors go to it instead of a
		/// message box, and sync capture messages use its window as owner.
		/// </summary>
		private NewMultiView mv;
		#endregion
		#region Static Variables

		/// <summary>
		/// Per-tab bundle of media objects that FillControl stores in TabItem.Tag.
		/// CloseContentObjects closes them, and CollectSavedSettings reads device state from them.
		/// Any member may be null, depending on whether the tab is a renderer, a live input or
		/// playlist-only.
		/// </summary>
		public class SendedStructure
		{
			public MWriterClass Writer;
			public MRendererClass Renderer;
			public MLiveClass Live;
			public MPlaylistClass Playlist;
			public string TabName;
		}
		#endregion

		#region Property Objects
		/// <summary>
		/// Attached property holding the device-class icon of a tab. It is set on every new tab
		/// from Resources/&lt;class&gt;.png, and its change callback does nothing.
		/// </summary>
		public static readonly DependencyProperty IsValuePassedProperty = DependencyProperty.RegisterAttached(
			"IsValuePassed", typeof(BitmapImage), typeof(MainWindow), new FrameworkPropertyMetadata(IsValuePassed_Changed));

		public static void SetIsValuePassed(DependencyObject obj, BitmapImage value)
		{
			obj.SetValue(IsValuePassedProperty, value);
		}

		public static BitmapImage GetIsValuePassed(DependencyObject obj)
		{
			return (BitmapImage) obj.GetValue(IsValuePassedProperty);
		}

		public static void IsValuePassed_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Attached string holding the input or output label from BoolToStr. Tabs whose class is
		/// "Playlist" never get it set.
		/// </summary>
		public static readonly DependencyProperty DevTypeProperty = DependencyProperty.RegisterAttached(
			"DevType", typeof(string), typeof(MainWindow), new FrameworkPropertyMetadata(DevType_Changed));

		public static void SetDevType(DependencyObject obj, string value)
		{
			obj.SetValue(DevTypeProperty, value);
		}

		public static string GetDevType(DependencyObject obj)
		{
			return (string)obj.GetValue(DevTypeProperty);
		}

		public static void DevType_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Maps the renderer flag to the localized output label and everything else to the input
		/// label.
		/// </summary>
		private string BoolToStr(bool conv)
		{
			if (conv == false)
				return Properties.Resources.InType;
			else
				return Properties.Resources.OutType;
		}

		/// <summary>
		/// Gives the digit appended as the last character of each tab's Uid. For example, device
		/// "Cam" as an input gives Uid "Cam0" and as a renderer "Cam1", so the same device name can
		/// be used once in each role.
		/// </summary>
		private int BoolToInt(bool conv)
		{
			if (conv == false)
				return 0;
			else
				return 1;
		}
		#endregion

		#region Synchronization Variables
		/// <summary>
		/// Static flag that is true only while a synchronized capture started in stop-on-command
		/// mode is running; it is cleared when that capture is stopped.
		/// </summary>
		public static bool IsSyncOK = false;
		/// <summary>
		/// Chooses which half of SyncStartStopMethod runs: false starts a synchronized capture,
		/// true stops the running one.
		/// </summary>
		private bool isSynchronized;
		/// <summary>
		/// Created anew on each synchronized start and kept so the stop path can reset and detach
		/// the same object.
		/// </summary>
		private MSyncClass _mObjSync;
		/// <summary>
		/// The scheduled start and stop times and their enable flags are round-tripped through
		/// SyncCapturingSchedulingWindow and polled by syncScheduleTimer_Tick.
		/// </summary>
		private DateTime syncStartTime;
		private DateTime syncStopTime;
		private bool isSyncStart;
		private bool isSyncStop;
		/// <summary>
		/// One-second polling timer created by ShowSyncCapturingScheduling; every failed sync start
		/// and every sync stop calls Stop on it.
		/// </summary>
		private DispatcherTimer syncScheduleTimer;
		#endregion

		#region init

		#region Constructor

		/// <summary>
		/// Channel limit read from the license file; -1 means no limit was read. AddTabItem
		/// compares it with _tabItems.Count, which includes the "+" tab.
		/// </summary>
		private int AvailableTabsNumber = -1;
		public MainWindow()
		{


			#region Configuration Loading

			// Defaults are applied before the file is read, so any element missing from the file
			// keeps its default value.
			MainSettings = new CryptedSettings();
			MainSettings.GoToDefault();
			SetSettings();

			try
			{
				// An unknown or malformed Language string makes the CultureInfo constructor throw,
				// and the catch then falls back to en-US and stores that back into the settings.
				SetDefaultCulture(new System.Globalization.CultureInfo(MainSettings.Language));
			}
			catch (Exception)
			{
				MainSettings.Language = "en-US";
				SetDefaultCulture(new System.Globalization.CultureInfo(MainSettings.Language));
			}

			#endregion
			//Метод для проверки лицензии
			ImplementLicense();

			//Может быть ошибочная настройка - недопустимое значение, поэтому его приходится перезаписывать
			if (Properties.Settings.Default.ColorSetting != "False" && Properties.Settings.Default.ColorSetting != "True")
			{
				// ImplementLicense has already run with the unsanitized value, so an invalid value
				// was treated as "not False" for this start; only later licenseTimer_Tick calls
				// see the reset value.
				Properties.Settings.Default.ColorSetting = "False";
				Properties.Settings.Default.Save();
			}
			//отложенная загрузка списков renderer и входных объектов
			StaticClass.FillLists();
			//Заполнение списка HotKeys
			HotKeyClass.InitializeHotKeyName();
			HotKeyClass.MainWindowHotkeyList = new List<RoutedCommand>();
			HotKeyClass.SetGestures();
			HotKeyClass.LoadHotKeys();

			#region UseWPF component
			// Must precede LoadingMainWindow, which reads tabDynamic and its "TabHeader" resource.
			InitializeComponent();
			#endregion
			#region Timer initialization

			#region License check Timer

			// Minimizing or restoring the window asks the selected tab's control to refresh
			// itself.
			StateChanged += OnStateChanged; 
			//Таймер для периодической проверки лицензии
			licenseTimer = new DispatcherTimer();
			// TimeSpan(days, hours, minutes, seconds): this gives a check every 23 hours 30
			// minutes, in addition to the direct calls made whenever the tab count changes.
			licenseTimer.Interval = new TimeSpan(0, 23, 30, 0);
			licenseTimer.Tick += licenseTimer_Tick;
			licenseTimer.Start();

			#endregion
			#endregion

			#region Path initialization

			// If the geometry cannot be parsed, path stays null and the "+" tab is created with an
			// empty header.
			path = null;
			try
			{
				path = new Path
				{
					Data = Geometry.Parse("M19.833,0L32.5,0 32.5,19.833999 52.334,19.833999 52.334,32.500999 32.5,32.500999 32.5,52.333 19.833,52.333 19.833,32.500999 0,32.500999 0,19.833999 19.833,19.833999z"),
					Margin = new Thickness(-2, 0, 0, 0),
					Width = 10,
					MinHeight = 22,
					Stretch = Stretch.Uniform,
					Fill = Brushes.Snow
				};
			}
			catch
			{
				// ignored
			}

			#endregion

			App.splashScreen.AddMessage(Properties.Resources.SplashInitComponents);
			// Creates _tabItems, which must exist before it is bound as ItemsSource on the next
			// line.
			LoadingMainWindow();

			tabDynamic.ItemsSource = _tabItems;
			// Runs after the tabs are loaded, so DefaultRenderer is validated against the devices
			// that are actually present.
			FillDeviceLists();
		}

		private void OnStateChanged(object sender, EventArgs eventArgs)
		{
			// Content is cast without a check; any tab that can be selected here is expected to
			// already hold a GeneralControl.
			TabItem selectedTab = (TabItem)tabDynamic.SelectedItem;


			if (selectedTab == null)
				return;

			GeneralControl tmpObject = (GeneralControl)selectedTab.Content;
			tmpObject.UpdateControl();
		}
		/// <summary>
		/// Rebuilds both static device-name lists from freshly enumerated devices, using temporary
		/// objects that are closed afterwards.
		/// </summary>
		private void FillDeviceLists()
		{
			//Заполнение списков устройств
			OutpuRenderersList = new List<string>();
			// The "no output" entry is always first, so the renderer list is never empty even with
			// zero devices.
			OutpuRenderersList.Add(Properties.Resources.NoOutput);

			MRendererClass tmpRenderer = new MRendererClass();
			int count;
			tmpRenderer.DeviceGetCount(0, "renderer", out count);

			for (int i = 0; i < count; i++)
			{
				string text;
				string param;
				tmpRenderer.DeviceGetByIndex(0, "renderer", i, out text, out param);
				OutpuRenderersList.Add(text);
			}
			// A saved default renderer that is no longer attached falls back to the "no output"
			// entry.
			if (!OutpuRenderersList.Contains(MainSettings.DefaultRenderer))
				MainSettings.DefaultRenderer = Properties.Resources.NoOutput;

			tmpRenderer.ObjectClose();

			InputDevicesList = new List<string>();


			MLiveClass tmpLive = new MLiveClass();

			tmpLive.DeviceGetCount(0, "video", out count);
			for (int i = 0; i < count; i++)
			{
				string text;
				string param;
				tmpLive.DeviceGetByIndex(0, "video", i, out text, out param);
				// The platform's "<None>" video entry is shown under the localized playlist-only
				// label.
				if(text == "<None>")
					text = Properties.Resources.PlaylistOnlyMode;

				InputDevicesList.Add(text);
			}
			tmpLive.ObjectClose();
		}

		/// <summary>
		/// Each known child element of the settings root is copied as a raw string into
		/// MainSettings, and unknown element names are ignored. The three list-valued elements hold
		/// an XML-serialized List&lt;string&gt; inside their text, and if one fails to deserialize
		/// it keeps its previous value.
		/// </summary>
		private void SetSettings()
		{
			if (File.Exists(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrinoVio", "Settings.dtc")))
			{
				try
				{
					XmlDocument xmlDoc = new XmlDocument();
					// With no resolver, loading does not fetch external DTDs or entities
					// referenced by the file.
					xmlDoc.XmlResolver = null;
					string commonSettingsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrinoVio");
					string settingsPath = System.IO.Path.Combine(commonSettingsPath, "Settings.dtc");
					xmlDoc.Load(settingsPath);
					XmlSerializer xs = new XmlSerializer(typeof(List<string>));
					if (xmlDoc.DocumentElement != null)
					{
						List<string> tabString;

						foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
						{

#pragma warning disable 612
							switch (node.Name)
							{
								case "IsPausePlaylistOnSwitch":
									MainSettings.IsPausePlaylistOnSwitch = node.InnerText;
									break;
								case "ActionTarget":
									MainSettings.ActionTarget = node.InnerText;
									break;
								case "UrlHistory":
									try
									{
										tabString = (List<string>)xs.Deserialize(new StringReader(node.InnerText));
										MainSettings.UrlHistory = tabString;
									}
									catch (Exception)
									{
										// ignored
									}
									break;
								case "VideoFormatIndex":
									MainSettings.VideoFormatIndex = node.InnerText;
									break;
								case "LastTabs":
									try
									{
										tabString = (List<string>)xs.Deserialize(new StringReader(node.InnerText));
										MainSettings.LastTabs = tabString;
									}
									catch
									{
									}
									break;
								case "AudioFormatIndex":
									MainSettings.AudioFormatIndex = node.InnerText;
									break;
								case "IsAction":
									MainSettings.IsAction = node.InnerText;
									break;
								case "IsCC":
									MainSettings.IsCC = node.InnerText;
									break;
								case "Language":
									MainSettings.Language = node.InnerText;
									break;
								case "Templates":
									try
									{
										tabString = (List<string>)xs.Deserialize(new StringReader(node.InnerText));
										MainSettings.Templates = tabString;
									}
									catch (Exception)
									{
										// ignored
									}
									break;
								case "IsRenaming":
									MainSettings.IsRenaming = node.InnerText;
									break;

								case "NoSignalImage":
									MainSettings.NoSignalImage = node.InnerText;
									break;
								case "CreateVirtualDevices":
									MainSettings.CreateVirtualDevices = node.InnerText;
									break;
								case "IsMuted":
									MainSettings.IsMuted = node.InnerText;
									break;
								case "IsSyncStop":
									MainSettings.IsSyncStop = node.InnerText;
									break;
								case "Use10bit":
									MainSettings.Use10bit = node.InnerText;
									break;
								case "DefaultBG":
									MainSettings.DefaultBG = node.InnerText;
									break;
								case "IsLastTabs":
									MainSettings.IsLastTabs = node.InnerText;
									break;

								case "ModalMultiView":
									MainSettings.ModalMultiView = node.InnerText;
									break;
								case "CloseOnLastTab":
									MainSettings.CloseOnLastTab = node.InnerText;
									break;
								case "DefaultRenderer":
									MainSettings.DefaultRenderer = node.InnerText;
									break;
								case "AskAboutOverlay":
									MainSettings.AskAboutOverlay = node.InnerText;
									break;
							}
#pragma warning restore 612
						}
					}
				}
				catch (Exception)
				{
					App.splashScreen.AddMessage(Properties.Resources.ConfigurationCorrupted);
					MainSettings.GoToDefault();
				}
			}
			else
				MainSettings.GoToDefault();
		}

		/// <summary>
		/// Decides between full and basic protection at startup and sets Premium. A missing file, a
		/// ColorSetting other than "False", an expired date or any parsing exception all lead to
		/// the three basic initializations with Premium false. A still-valid license passes its
		/// whole text and the four constants to DirectTakeProtectionClass.
		/// </summary>
		private void ImplementLicense()
		{
			string commonSettingsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrinoVio");
			string licensePath = System.IO.Path.Combine(commonSettingsPath, "License.dtl");
			if (File.Exists(licensePath))
			{
				if (Properties.Settings.Default.ColorSetting != "False")
				{
					DirectTakeLic.IntializeProtection();
					DecoderlibLic.IntializeProtection();
					EncoderlibLic.IntializeProtection();
					MainSettings.Premium = false;
					return;
				}

				try
				{
					string licText = File.ReadAllText(licensePath);
					long firstKey = 63381187L;
					long secondKey = 62028569L;
					long thirdKey = 64045939L;
					long fourthKey = 66969437L;

					// Only the text between the first pair of marker tags is searched for keys;
					// Singleline lets the match span line breaks.
					Regex regex = new Regex(@"\[AlnoDex\](.*?)\[AlnoDex\]", RegexOptions.Singleline);
					string resRegex = regex.Match(licText).Value;

					int availableTabs = -1;
					var tabsRegex = new Regex("License.DTChannels=(.+?)", RegexOptions.Multiline);
					string channelsRegex = tabsRegex.Match(resRegex).Value;

					// A channel value that does not convert to an int leaves availableTabs at -1,
					// which means no limit.
					if (!string.IsNullOrEmpty(channelsRegex))
					{
						try
						{
							string channelsVal = channelsRegex.Substring("License.DTChannels=".Length);
							availableTabs = Convert.ToInt32(channelsVal);
						}
						catch (Exception)
						{
							availableTabs = -1;
						}

					}

					// Without Singleline the dot stops at a line break, so this captures the rest
					// of the expiration line only.
					var expDateRegex = new Regex("License.ExpirationDate=(.*)", RegexOptions.Multiline);
					string expRegex = expDateRegex.Match(resRegex).Value;

					bool isOK = true;
					// If the license has no expiration key, isOK stays true and the license counts
					// as valid.
					if (!string.IsNullOrEmpty(expRegex.Trim()))
					{
						string expDate = expRegex.Substring("License.ExpirationDate=".Length);
						isOK = CheckLicenseDate(expDate.Trim());
					}

					// The channel limit is stored even when the date check then fails.
					if (availableTabs >= 0)
					{
						AvailableTabsNumber = availableTabs;
					}

					if (isOK)
					{
						DirectTakeProtectionClass.ReceiveParameters(licText, firstKey, secondKey, thirdKey, fourthKey);
						DirectTakeProtectionClass.IntializeProtection();

						MainSettings.Premium = true;
					}
					else
					{
						try
						{
							// An expired license file is removed, so later startups and timer
							// checks take the no-file branch.
							File.Delete(licensePath);
						}
						catch
						{
							// ignored
						}

						CustomMessage.Display(Properties.Resources.LicExpiredDate, true);
						DirectTakeLic.IntializeProtection();
						DecoderlibLic.IntializeProtection();
						EncoderlibLic.IntializeProtection();
						MainSettings.Premium = false;
					}
				}
				catch (Exception)
				{

					DirectTakeLic.IntializeProtection();
					DecoderlibLic.IntializeProtection();
					EncoderlibLic.IntializeProtection();

					MainSettings.Premium = false;
				}
			}
			else
			{
				DirectTakeLic.IntializeProtection();
				DecoderlibLic.IntializeProtection();
				EncoderlibLic.IntializeProtection();
				MainSettings.Premium = false;
			}
		}

		/// <summary>
		/// Expects three space-separated parts once commas are removed: a month name for
		/// StaticClass.GetMonth, then the day, then the year. Fewer parts or non-numeric values
		/// throw, which ImplementLicense's catch turns into basic mode. The comparison uses today's
		/// date only, so the license is still valid on the expiration day itself.
		/// </summary>
		private bool CheckLicenseDate(string expDate)
		{
			string[] parsedDate = expDate.Replace(",", "").Split(' ');
			int year = Convert.ToInt32(parsedDate[2], CultureInfo.InvariantCulture);
			int day = Convert.ToInt32(parsedDate[1], CultureInfo.InvariantCulture);
			int month = StaticClass.GetMonth(parsedDate[0]);
			DateTime licenseDate = new DateTime(year, month, day);
			return DateTime.Now.Date <= licenseDate;
		}

		/// <summary>
		/// Uses reflection to write CultureInfo's private static default-culture fields. Two
		/// field-name schemes are tried, each in its own try, so a failure on one scheme does not
		/// skip the other.
		/// </summary>
		public void SetDefaultCulture(System.Globalization.CultureInfo culture)
		{
			Type type = typeof(System.Globalization.CultureInfo);
			try
			{
				type.InvokeMember("s_userDefaultCulture",
					System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
					null,
					culture,
					new object[] { culture }

				   );
				type.InvokeMember("s_userDefaultUICulture",
					System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
					null,
					culture,
					new object[] { culture }
				   );
			}
			catch
			{
				//Stub for .NET 3.x and older
			}

			try
			{
				type.InvokeMember("m_userDefaultCulture",
					System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
					null,
					culture,
					new object[] { culture }

				   );
				type.InvokeMember("m_userDefaultUICulture",
					System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
					null,
					culture,
					new object[] { culture }
				   );
			}
			catch
			{
				//stub
			}
		}



		#endregion

		#region Core

		private void LoadingMainWindow()
		{
			#region Core Initialization
			//Коллекция всех устройств
			try
			{
				// The "+" tab is added first and every later tab is inserted at Count - 1, so "+"
				// always stays the last item.
				_tabItems = new ObservableCollection<TabItem>();
			}
			catch
			{
				//ignored
			}
			_tabAdd = new TabItem
			{
				Name = "Adder",
				ToolTip = Properties.Resources.AddNewDevice,
				HorizontalAlignment = HorizontalAlignment.Left,
				Margin = new Thickness(0, 0, 0, 0),
				Header = path

			};
			_tabAdd.MouseLeftButtonUp += tabAdd_MouseLeftButtonUp;
			_tabItems.Add(_tabAdd);

			// Selection handling stays detached while tabs are built; FillControl re-attaches it
			// once a tab's content is ready.
			tabDynamic.SelectionChanged -= tabDynamic_SelectionChanged;

			//Запуск таймера сбора ненужных данных после инициализации

			try
			{
				collectorTimer = new DispatcherTimer();
				// Ticks every 500 ms; ShowMultiview stops it while a modal multiview is open.
				collectorTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
				collectorTimer.Tick += collectorTimer_Tick;
				collectorTimer.Start();
			}
			catch (Exception)
			{
			}
#endregion
			//Считывание конфигурации предыдущего сеанса

			#region Loading previous session set devices
			
			if (MainSettings.IsLastTabs == "True" && MainSettings.LastTabs.Count > 0)
			{

				bool isOK = true;

				// The tab limit is only enforced here when the license is premium and gives a
				// positive channel count.
				if (MainSettings.Premium && AvailableTabsNumber > 0)
				{
					if (AvailableTabsNumber < MainSettings.LastTabs.Count)
					{
						// Cancel means none of the saved tabs are restored, and the else branch
						// below opens one default device instead.
						isOK = CustomMessage.Display(
							MainSettings.LastTabs.Count + " " + Properties.Resources.PreviousSessionTabs + Environment.NewLine +
							Properties.Resources.PreviousSessionAllowed + AvailableTabsNumber +
							Properties.Resources.PreviousSessionWord + Environment.NewLine +
							Properties.Resources.PreviousSessionCheck + Environment.NewLine +
							Properties.Resources.PreviousSessionPressOk + Environment.NewLine +
							Properties.Resources.PreviousSessionPressCancel,
							Properties.Resources.ActiovationQuestioHeader, true, false) == MessageBoxResult.OK;
					}
				}
				if (isOK)
				{
					App.splashScreen.AddMessage(Properties.Resources.SplashPreviousSession);
					foreach (string tab in MainSettings.LastTabs)
					{
						// Each entry is the block written by CollectSavedSettings; splitting on
						// any line-break form gives one field per index.
						string[] tags = Regex.Split(tab, "\r\n|\r|\n");
						string name = "";

						#region Parse previous session data
						try
						{
							name = tags[0].Trim();
						}
						catch (Exception)
						{
							continue;
						}
						string isRendererText, device;
						try
						{
							// The fixed offsets skip the labels CollectSavedSettings writes:
							// "IsRenderer: " is 12 characters and "Device: " is 8. An entry too
							// short for these fields is skipped.
							isRendererText = tags[1].Substring(12).Trim();
							device = tags[2].Substring(8).Trim();
						}
						catch (Exception)
						{
							continue;
						}
						int tmpIR;
						try
						{
							// A non-numeric renderer flag stops restoring all remaining entries,
							// not just this one.
							tmpIR = Convert.ToInt32(isRendererText);

						}
						catch (Exception)
						{
							break;
						}

						MRendererClass rend = null;
						MLiveClass live = null;
						bool isRend = false;
						if (tmpIR != 1)
						{
							live = new MLiveClass();

							// Input objects get three input buffers and the configured no-signal
							// picture before a device is chosen.
							live.PropsSet("object::input.buffers", "3");
							live.PropsSet("object::no_signal.picture", MainSettings.NoSignalImage);
							isRend = false;

						}
						else
						{
							rend = new MRendererClass();
							rend.PropsSet("output.10bit", MainSettings.Use10bit.ToLower());
							rend.PropsSet("_directtake_", "true");
						}

						string PlaylistConfiguration = string.Empty;

						if (tmpIR == 1)
						{
							try
							{
								// The renderer is started and closed once to check the device can
								// be opened; any failure skips the entry. Index 3 then holds
								// "Playlist: " (10 characters).
								rend.DeviceSet("renderer", device, "");
								App.splashScreen.AddMessage(Properties.Resources.SplashInitDevice + device);
								rend.ObjectStart(null);
								rend.ObjectClose();

								PlaylistConfiguration = tags[3].Substring(10).Trim();
								isRend = true;
							}
							catch (Exception)
							{
								continue;
							}


						}
						else
						{
							#region Configure Input Object
							try
							{
								try
								{
									live.DeviceSet("video", device, "");
									string tds = device;
									if (device == "<None>")
										tds = Properties.Resources.PlaylistOnlyMode;
									App.splashScreen.AddMessage(Properties.Resources.SplashInitDevice + tds);


								}
								catch
								{
									continue;
								}

								try
								{
									// Each optional field of an input entry is applied in its own
									// try, so a missing or rejected line leaves that setting at
									// the object's default. Label lengths: "Line-in: " 9, "Format:
									// " 8, "Audio: " 7.
									string lineIn = tags[3].Substring(9).Trim();
									live.DeviceSet("video::line-in", lineIn, "");


								}
								catch
								{
									//ignored
								}
								try
								{
									string format = tags[4].Substring(8).Trim();
									// The saved value is an input-format index; the format
									// properties are looked up by that index and then applied.
									int fmt = Convert.ToInt32(format);
									M_VID_PROPS vidProps = new M_VID_PROPS();
									string formatName = string.Empty;
									live.FormatVideoGetByIndex(eMFormatType.eMFT_Input, fmt, out vidProps, out formatName);

									live.FormatVideoSet(eMFormatType.eMFT_Input, ref vidProps);
								}
								catch (Exception)
								{
									//ignored
								}
								// Audio input is fixed at 16 channels of 16-bit samples at 48000
								// Hz, the same as in SetDefaultDevice.
								M_AUD_PROPS aud = new M_AUD_PROPS
								{
									nChannels = 16,
									nTrackSplitBits = 0,
									nBitsPerSample = 16,
									nSamplesPerSec = 48000
								};
								try
								{
									live.FormatAudioSet(eMFormatType.eMFT_Input, ref aud);
								}
								catch (Exception)
								{
									//ignored
								}

								try
								{
									string extAudio = tags[5].Substring(7).Trim();
									live.DeviceSet("ext_audio", extAudio, "");
								}
								catch
								{

									//ignored
								}

								try
								{
									// "ExtAudioChannels: " is 18 characters, "Channels: " 10, "LTC
									// Enabled: " 13, "LTC Device: " 12 and "Playlist: " 10; these
									// match the order CollectSavedSettings writes.
									string extChannels = tags[6].Substring(18).Trim();
									live.PropsSet("object::ext_audio.insert_to_channels", extChannels);
								}
								catch (Exception)
								{
									//..ignored
								}

								try
								{
									string channels = tags[7].Substring(10).Trim();
									live.PropsSet("object::audio_channels", channels);
								}
								catch (Exception)
								{
									//.ignored
								}

								try
								{
									string ltcEnabled = tags[8].Substring(13).Trim();
									live.PropsSet("object::ltc.enabled", ltcEnabled);
								}
								catch (Exception)
								{
									//..ignored
								}

								try
								{
									string ltcDevice = tags[9].Substring(12).Trim();
									live.PropsSet("object::ltc.audio_device", ltcDevice);
								}
								catch (Exception)
								{
									//..ignored
								}

								try
								{
									PlaylistConfiguration = tags[10].Substring(10).Trim();
								}
								catch (Exception)
								{
									//...ignored
								}

							}
							catch (Exception)
							{
								App.splashScreen.AddMessage(
									Properties.Resources.Device + device + Properties.Resources.DeviceBusy);
								continue;
							}

							#endregion
						}
						#endregion


						string deviceName;
						string param;
						int index;
						string activeName, activeParam;



						if (isRend)
						{
							rend.DeviceGet("renderer", out deviceName, out param, out index);
							rend.DeviceGetByIndex(0, "renderer", index, out activeName, out activeParam);

							// Extracts the device class from the device's parameter string:
							// Substring(11) drops "dev_class='" and the text is cut at the last
							// quote. For example, "dev_class='Foo'" becomes "Foo'" and then "Foo".
							// No match gives "DirectShow". The class names the icon file.
							Regex r = new Regex(@"dev_class='(.+?)'");
							string s = r.Match(activeParam).Value;

							if (!string.IsNullOrEmpty(s))
							{
								s = s.Substring(11);
								try
								{
									s = s.Substring(0, s.LastIndexOf("'", StringComparison.Ordinal));
								}
								catch (Exception)
								{
									s = string.Empty;
								}
							}

							activeName = !string.IsNullOrEmpty(s) ? s : "DirectShow";

							// The media object gets the same "tab{N}" name as the TabItem created
							// below.
							rend.ObjectNameSet(string.Format("tab{0}", _tabCounter));
						}
						else
						{
							live.DeviceGet("video", out deviceName, out param, out index);
							live.DeviceGetByIndex(0, "video", index, out activeName, out activeParam);

							Regex r = new Regex(@"dev_class='(.+?)'");
							string s = r.Match(activeParam).Value;

							if (!string.IsNullOrEmpty(s))
							{
								s = s.Substring(11);
								try
								{
									s = s.Substring(0, s.LastIndexOf("'", StringComparison.Ordinal));
								}
								catch (Exception)
								{
									s = string.Empty;
								}
							}

							activeName = !string.IsNullOrEmpty(s) ? s : "DirectShow";

							live.ObjectNameSet(string.Format("tab{0}", _tabCounter));
						}

						// Playlist-only inputs use the localized label as their name and the
						// "Playlist" icon class.
						if (deviceName == "<None>")
						{
							deviceName = Properties.Resources.PlaylistOnlyMode;
							activeName = "Playlist";
						}

						int count = _tabItems.Count;
						_tab = new TabItem()
						{
							Name = string.Format("tab{0}", _tabCounter),
							HorizontalContentAlignment = HorizontalAlignment.Stretch,
							HeaderTemplate = tabDynamic.FindResource("TabHeader") as DataTemplate,
							ToolTip = ""
						};
						_tab.ToolTipOpening += tttab_ToolTipOpening;
						var img = new BitmapImage();
						img.BeginInit();
						img.UriSource = new Uri("pack://application:,,,/BrinoVio;component/Resources/" + activeName + ".png");
						img.EndInit();
						SetIsValuePassed(_tab, img);
						if (activeName != "Playlist")
						{
							SetDevType(_tab, BoolToStr(isRend));
						}
						_tab.Header = name;
						// Uid is the device name plus the role digit; AddTabItem uses it to reject
						// a second tab for the same device in the same role.
						_tab.Uid = deviceName + BoolToInt(isRend);

						// Inserted before the "+" tab, and the license and widths are re-evaluated
						// for the new count.
						_tabItems.Insert(count - 1, _tab);
						licenseTimer_Tick(null, null);
						ReCalculateWidth();
						GeneralControl tmpControl = new GeneralControl();
						tmpControl.GCDiskFullCapture += tmpControl_GCDiskFullCapture;
						tmpControl.GCStartCaptureControl += tmpControl_GCStartCaptureControl;
						tmpControl.MainUpdateTemplate += _tmpControl_MainUpdateTemplate;
						tmpControl.CloseTabError += tmpControl_CloseTabError;
						// Copies are taken because _tab, isRend and _tabCounter change on later
						// iterations, while the thread lambdas run afterwards.
						int localCounter = _tabCounter;
						bool localIsRenderer = isRend;
						TabItem localTab = _tab;
						tmpControl.RemoveUnusedTabs(localIsRenderer, activeName);
						if (localIsRenderer)
						{
							if (live != null)
								live.ObjectClose();
							MRendererClass localRender = rend;
							// The last argument becomes FillControl's isWinLoad: only the first
							// restored tab (counter 0) passes false and gets selected, and later
							// ones keep index 0 selected.
							Thread th = new Thread(() => FillControl(localTab, null, localRender, tmpControl, localIsRenderer, (localCounter > 0), PlaylistConfiguration))
							{
								Name = "FillControl"
							};
							th.Start();
						}
						else
						{
							if (rend != null)
								rend.ObjectClose();
							MLiveClass localSource = live;
							Thread th = new Thread(() => FillControl(localTab, localSource, null, tmpControl, localIsRenderer, (localCounter > 0), PlaylistConfiguration))
							{
								Name = "FillControl"
							};
							th.Start();
						}

						// Removing before adding ensures the handler is attached exactly once.
						tabDynamic.SelectionChanged -= tabDynamic_SelectionChanged;
						tabDynamic.SelectionChanged += tabDynamic_SelectionChanged;


						_tabCounter++;


					}
					// Only the "+" tab remains when every saved entry failed, so a default device
					// is opened instead.
					if (_tabItems.Count < 2)
					{
						SetupDefaultDevice(null, null);
					}
				}
				else
				{
					SetupDefaultDevice(null, null);
				}
			}
			//...или ручная настройка
			else
			{
				SetupDefaultDevice(null, null);
			}

			#endregion
		}

		/// <summary>
		/// Both arguments are normally null; SetDefaultDevice creates the objects through its ref
		/// parameters. _tab is assigned first because SetDefaultDevice names the live object after
		/// _tab.Name.
		/// </summary>
		private void SetupDefaultDevice(MLiveClass liveSource, MRendererClass render)
		{
			//Формирование данных для добавляемого входного объекта
			int index = _tabItems.Count;
			_tab = new TabItem
			{
				Name = string.Format("tab{0}", _tabCounter),
				HorizontalContentAlignment = HorizontalAlignment.Stretch,
				HeaderTemplate = tabDynamic.FindResource("TabHeader") as DataTemplate
			};
			bool isRender = SetDefaultDevice(ref liveSource, ref render);
			

			string deviceType, searchResult, searchResultInt, deviceClass;
			int tmpInt;
			if (isRender)
			{
				render.DeviceGet("renderer", out deviceType, out searchResult, out tmpInt);
				render.DeviceGetByIndex(0, "renderer", tmpInt, out searchResultInt, out searchResult);

				Regex r = new Regex(@"dev_class='(.+?)'");
				string s = r.Match(searchResult).Value;

				if (!string.IsNullOrEmpty(s))
				{
					s = s.Substring(11);
					try
					{
						s = s.Substring(0, s.LastIndexOf("'", StringComparison.Ordinal));
					}
					catch (Exception)
					{
						s = string.Empty;
					}
				}

				deviceClass = !string.IsNullOrEmpty(s) ? s : "DirectShow";

				render.ObjectNameSet(string.Format("tab{0}", _tabCounter));
			}
			else
			{
				liveSource.DeviceGet("video", out deviceType, out searchResult, out tmpInt);
				liveSource.DeviceGetByIndex(0, "video", tmpInt, out searchResultInt, out searchResult);

				Regex r = new Regex(@"dev_class='(.+?)'");
				string s = r.Match(searchResult).Value;

				if (!string.IsNullOrEmpty(s))
				{
					s = s.Substring(11);
					try
					{
						s = s.Substring(0, s.LastIndexOf("'", StringComparison.Ordinal));
					}
					catch (Exception)
					{
						s = string.Empty;
					}
				}

				deviceClass = !string.IsNullOrEmpty(s) ? s : "DirectShow";

				liveSource.ObjectNameSet(string.Format("tab{0}", _tabCounter));
			}

			// Same playlist-only relabeling and Uid scheme as in LoadingMainWindow.
			if (deviceType == "<None>")
			{
				deviceType = Properties.Resources.PlaylistOnlyMode;
				deviceClass = "Playlist";
			}

			_tab.ToolTip = "";
			_tab.ToolTipOpening += tttab_ToolTipOpening;
			_tab.Header = deviceType;
			_tab.Uid = deviceType + BoolToInt(isRender);
			var img = new BitmapImage();
			img.BeginInit();
			img.UriSource = new Uri("pack://application:,,,/BrinoVio;component/Resources/" + deviceClass + ".png");
			img.EndInit();
			SetIsValuePassed(_tab, img);
			if (deviceClass != "Playlist")
			{
				SetDevType(_tab, BoolToStr(isRender));
			}

			//Добавление входного объекта в коллекцию
			_tabItems.Insert(index - 1, _tab);
			licenseTimer_Tick(null, null);
			ReCalculateWidth();
			GeneralControl tmpControl = new GeneralControl();
			tmpControl.GCDiskFullCapture += tmpControl_GCDiskFullCapture;
			tmpControl.GCStartCaptureControl += tmpControl_GCStartCaptureControl;
			tmpControl.MainUpdateTemplate += _tmpControl_MainUpdateTemplate;
			tmpControl.CloseTabError += tmpControl_CloseTabError;
			tmpControl.RemoveUnusedTabs(isRender, deviceClass);

			if (isRender)
			{
				if (liveSource != null)
					liveSource.ObjectClose();

				// The lambda reads the _tab field when the thread runs, not the value it had at
				// this point.
				Thread th = new Thread(() => FillControl(_tab, null, render, tmpControl, true, false, ""))
				{
					Name = "FillControl"
				};
				th.Start();
			}
			else
			{
				if (render != null)
					render.ObjectClose();

				Thread th = new Thread(() => FillControl(_tab, liveSource, null, tmpControl, false, false, ""))
				{
					Name = "FillControl"
				};
				th.Start();
			}

			tabDynamic.SelectionChanged -= tabDynamic_SelectionChanged;
			tabDynamic.SelectionChanged += tabDynamic_SelectionChanged;

		}

		/// <summary>
		/// Counts disk-full events since the last capture start, so only the first one shows a
		/// message; it is reset by GCStartCaptureControl and at every synchronized start.
		/// </summary>
		public static int IsDiskFull = 0;
		private void tmpControl_GCDiskFullCapture(object sender, RoutedEventArgs e)
		{
			IsDiskFull++;
			if (IsDiskFull > 1)
				return;
			if (mv != null)
				mv.ShowDiskFullError();
			else
				CustomMessage.Display(Properties.Resources.DiskFullError, Window.GetWindow(this));
		}

		private void tmpControl_GCStartCaptureControl(object sender, RoutedEventArgs e)
		{
			IsDiskFull = 0;
		}

		/// <summary>
		/// A tab reporting a fatal error goes through the normal close command, which acts on the
		/// selected tab.
		/// </summary>
		private void tmpControl_CloseTabError(object sender, RoutedEventArgs e)
		{
			CloseTab(null, null);
		}

		private void collectorTimer_Tick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Also called directly with null arguments after every change to the tab count. Full
		/// protection is kept only when the license file exists, ColorSetting is "False", a channel
		/// count parses and the device tab count (Count - 1, excluding "+") does not exceed it. For
		/// example, a limit of 4 with five items gives 4 &lt;= 4, so protection stays full. A
		/// license without a channel count ends in the basic branch here.
		/// </summary>
		private void licenseTimer_Tick(object sender, EventArgs e)
		{
			string commonSettingsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrinoVio");
			string licensePath = System.IO.Path.Combine(commonSettingsPath, "License.dtl");
			if (!File.Exists(licensePath))
			{
				DirectTakeLic.IntializeProtection();
				DecoderlibLic.IntializeProtection();
				EncoderlibLic.IntializeProtection();
				return;
			}

			if (Properties.Settings.Default.ColorSetting != "False")
			{
				DirectTakeLic.IntializeProtection();
				DecoderlibLic.IntializeProtection();
				EncoderlibLic.IntializeProtection();
				return;
			}

			try
			{
				string licText = File.ReadAllText(licensePath);
				long firstKey = 63381187L;
				long secondKey = 62028569L;
				long thirdKey = 64045939L;
				long fourthKey = 66969437L;
				Regex regex = new Regex(@"\[AlnoDex\](.*?)\[AlnoDex\]", RegexOptions.Singleline);
				string resRegex = regex.Match(licText).Value;

				int availableTabsCount = -1;
				var tabsRegex = new Regex("License.DTChannels=(.+?)", RegexOptions.Multiline);
				string channelsRegex = tabsRegex.Match(resRegex).Value;

				if (!string.IsNullOrEmpty(channelsRegex))
				{
					try
					{
						string channelsVal = channelsRegex.Substring("License.DTChannels=".Length);
						availableTabsCount = Convert.ToInt32(channelsVal);
					}
					catch (Exception)
					{
						availableTabsCount = -1;
					}

				}

				if (availableTabsCount >= 0 && _tabItems.Count - 1 <= availableTabsCount)
				{
					DirectTakeProtectionClass.ReceiveParameters(licText, firstKey, secondKey, thirdKey, fourthKey);
					DirectTakeProtectionClass.IntializeProtection();
					return;
				}

				DirectTakeLic.IntializeProtection();
				DecoderlibLic.IntializeProtection();
				EncoderlibLic.IntializeProtection();
			}
			catch (Exception)
			{
				
				DirectTakeLic.IntializeProtection();
				DecoderlibLic.IntializeProtection();
				EncoderlibLic.IntializeProtection();
			}
		}


		/// <summary>
		/// Clicking the "+" tab is the mouse path to adding a device.
		/// </summary>
		private void tabAdd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			AddTabItem();
		}

		/// <summary>
		/// Метод для асинхронной загрузки GeneralControl
		/// </summary>
		/// <param name="tab">Входной таб</param>
		/// <param name="live">Источник захвата</param>
		/// <param name="rend">Плеер</param>
		/// <param name="isrend">Является ли плеером</param>
		/// <param name="ctrl">Контрол для загрузки</param>
		/// <param name="isWinLoad">Является ли загрузка системной при запуске программы</param>
		private void FillControl(TabItem tab, MLiveClass live, MRendererClass rend,
			GeneralControl ctrl, bool isrend, bool isWinLoad, string playlistConfig)
		{

			// Invoke is synchronous, so the tab is selected, the other tabs are muted and the
			// loading ring is shown before any media object is created on this thread.
			tabDynamic.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
			{



				tabDynamic.SelectionChanged -= tabDynamic_SelectionChanged;
				if (isWinLoad)
					tabDynamic.SelectedIndex = 0;
				else
					tabDynamic.SelectedItem = tab;


				foreach (TabItem item in _tabItems)
				{
					GeneralControl tmpForMute = item.Content as GeneralControl;
					if (tmpForMute != null)
					{
						if (item.IsSelected)
							tmpForMute.UnMuteMelement();
						else
							tmpForMute.MuteMelement();

					}
				}


				ctrl.ShowRing();
				tab.Content = ctrl;
			}));

			string name = string.Empty;
			string param;
			int index;
			MPlaylistClass pl = null;
			MWriterClass wr = null;

			if (live != null)
			{
				live.DeviceGet("video", out name, out param, out index);
				try
				{
					// Live inputs get a writer set to keep playing while recording. Failing to
					// create a writer or playlist shows a registration hint and ends the process.
					wr = new MWriterClass();
					wr.PropsSet("play_while_rec", "true");
					wr.PropsSet("_directtake_", "true");
				}
				catch (Exception)
				{
					CustomMessage.Display(
						Properties.Resources.createWriterFail + Environment.NewLine +
						Properties.Resources.MakeSureRegistered, Window.GetWindow(this));
					Environment.Exit(0);
				}


				// A playlist object is created only for playlist-only inputs and for renderers;
				// other live inputs have none.
				if (name == "<None>")
				{
					try
					{
						pl = new MPlaylistClass();
						pl.PropsSet("_directtake_", "true");
						pl.PropsSet("dynamic", "false");
					}
					catch (Exception)
					{
						CustomMessage.Display(
							Properties.Resources.createPlaylistFail + Environment.NewLine +
							Properties.Resources.MakeSureRegistered, Window.GetWindow(this));
						Environment.Exit(0);
					}
				}
			}
			else
			{

				try
				{
					pl = new MPlaylistClass();
					pl.PropsSet("_directtake_", "true");
					pl.PropsSet("dynamic", "false");
				}
				catch (Exception)
				{
					CustomMessage.Display(
						Properties.Resources.createPlaylistFail + Environment.NewLine +
						Properties.Resources.MakeSureRegistered, Window.GetWindow(this));
					Environment.Exit(0);
				}
			}

			SendedStructure tmp = new SendedStructure
			{
				Live = live,
				Playlist = pl,
				Writer = wr,
				Renderer = rend
			};
			tab.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
			{
				tmp.TabName = tab.Header.ToString();
				tab.Tag = tmp;
			}));


			ctrl.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
			{
				ctrl.Name = string.Format("tab{0}", _tabCounter);
				// Runs on the UI thread. On failure, the tab's objects are closed, the tab is
				// removed, and tmp is set to null; because Invoke waits, the check after this call
				// sees the null and stops.
				var success = ctrl.SetControlledObject(live, pl, rend, wr, tab.Name, tabDynamic, isrend, isWinLoad, playlistConfig);
				if (!success)
				{
					if (isrend)
					{
						if (rend != null)
							rend.DeviceGet("renderer", out name, out param, out index);
					}
					else
					{
						if (live != null)
							live.DeviceGet("video", out name, out param, out index);
					}

					CustomMessage.Display(Properties.Resources.Device + name + Properties.Resources.DeviceBusy, Window.GetWindow(this));
					CloseContentObjects(tmp);
					_tabItems.Remove(tab);
					licenseTimer_Tick(null, null);
					ReCalculateWidth();

					// If removing the failed tab left only "+", the window closes or prompts for a
					// new device, depending on CloseOnLastTab.
					if (_tabItems.Count < 2)
					{
						if (MainSettings.CloseOnLastTab == "True")
							Close();
						else
							AddTabItem();
					}

					tabDynamic.SelectionChanged -= tabDynamic_SelectionChanged;
					tabDynamic.SelectionChanged += tabDynamic_SelectionChanged;

					if (isWinLoad)
						tabDynamic.SelectedIndex = 0;
					else
						tabDynamic.SelectedItem = _previousTab;

					_previousTab = (TabItem) tabDynamic.SelectedItem;
					tmp = null;
				}
			}));

			if (tmp == null)
				return;

			Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
			{
				tab.Tag = tmp;

				ctrl.HideRing();
				// The counter advances only when a tab finished loading, and selection handling is
				// re-attached once.
				_tabCounter++;
				if (isWinLoad)
					tabDynamic.SelectedIndex = 0;
				else
					tabDynamic.SelectedItem = tab;

				_previousTab = (TabItem)tabDynamic.SelectedItem;
				tabDynamic.SelectionChanged -= tabDynamic_SelectionChanged;
				tabDynamic.SelectionChanged += tabDynamic_SelectionChanged;
			}));
		}


		/// <summary>
		/// Добавления входного объекта
		/// </summary>
		private void AddTabItem()
		{
			// Count includes "+", so the test asks when the device tabs already reach the limit.
			// For example, a limit of 2 with two tabs plus "+" gives 2 < 3, so the user is asked.
			int index = _tabItems.Count;

			if (AvailableTabsNumber >= 0 && AvailableTabsNumber < index)
			{
				if (CustomMessage.AskQuestion(Properties.Resources.IfYouAdd + Environment.NewLine + Properties.Resources.IfYouAdd2 + Environment.NewLine + Properties.Resources.AvailableNumber + " " + AvailableTabsNumber, Properties.Resources.LicenseNotification, Window.GetWindow(this)) != MessageBoxResult.OK)
					return;
				else
				{
					// Confirming saves the session, moves the license aside with CopyLicense, and
					// restarts the program, which then runs without the license until it is
					// restored.
					CollectSavedSettings();
					CopyLicense();

					System.Diagnostics.Process.Start(System.Windows.Application.ResourceAssembly.Location);
					Environment.Exit(0);
				}
			}




			DeviceSelector dlg = new DeviceSelector { Owner = this };

			dlg.SetControlledObject(null, null);
			bool? dialogResult = dlg.ShowDialog();

			// The selector can ask to close the whole window, which takes priority over its dialog
			// result.
			if (dlg.CloseOnLastDevice)
			{
				Close();
				return;
			}

			if (dialogResult == false || !dialogResult.HasValue) return;

			//Заполнение структуры данных
			string deviceType, searchResult, searchResultInt, deviceClass;
			int tmpInt;

			if (dlg.isRenderer)
			{
				dlg.Renderer.DeviceGet("renderer", out deviceType, out searchResult, out tmpInt);
				dlg.Renderer.DeviceGetByIndex(0, "renderer", tmpInt, out searchResultInt, out searchResult);

				Regex r = new Regex(@"dev_class='(.+?)'");
				string s = r.Match(searchResult).Value;

				if (!string.IsNullOrEmpty(s))
				{
					s = s.Substring(11);
					try
					{
						s = s.Substring(0, s.LastIndexOf("'", StringComparison.Ordinal));
					}
					catch (Exception)
					{
						s = string.Empty;
					}
				}

				deviceClass = !string.IsNullOrEmpty(s) ? s : "DirectShow";
			}
			else
			{
				dlg.MPDevice.DeviceGet("video", out deviceType, out searchResult, out tmpInt);
				dlg.MPDevice.DeviceGetByIndex(0, "video", tmpInt, out searchResultInt, out searchResult);

				Regex r = new Regex(@"dev_class='(.+?)'");
				string s = r.Match(searchResult).Value;

				if (!string.IsNullOrEmpty(s))
				{
					s = s.Substring(11);
					try
					{
						s = s.Substring(0, s.LastIndexOf("'", StringComparison.Ordinal));
					}
					catch (Exception)
					{
						s = string.Empty;
					}
				}

				deviceClass = !string.IsNullOrEmpty(s) ? s : "DirectShow";
			}

			// Settings are saved as soon as the dialog is accepted, before the duplicate check can
			// still reject the device.
			MainSettings.Save();

			if (deviceType == "<None>")
			{
				deviceType = Properties.Resources.PlaylistOnlyMode;
				deviceClass = "Playlist";
				// For a playlist-only input the selector's renderer is closed and dropped.
				dlg.Renderer.ObjectClose();
				dlg.Renderer = null;
			}

			foreach (TabItem i in _tabItems)
			{
				try
				{
					// Playlist-only tabs may exist several times; any other device can have only
					// one tab per role.
					if (i.Uid == (deviceType + BoolToInt(dlg.isRenderer)) && deviceType!= Properties.Resources.PlaylistOnlyMode)
					{

						CustomMessage.Display(deviceType + Properties.Resources.AlreadyInUse,
							Window.GetWindow(this));
						try { if (dlg.MPDevice != null) dlg.MPDevice.ObjectClose(); }
						catch { }
						try { if (dlg.Renderer != null) dlg.Renderer.ObjectClose(); }
						catch { }
						tabDynamic.SelectedItem = _previousTab;
						return;
					}
				}
				catch
				{
					//ignored
				}
			}

			if (!dlg.isRenderer)
			{
				try
				{
					if (dlg.Renderer != null)
					{
						dlg.Renderer.ObjectClose();
					}
					dlg.Renderer = null;
				}
				catch
				{
					// ignored
				}

				dlg.MPDevice.ObjectNameSet(string.Format("tab{0}", _tabCounter));
			}
			else
			{
				try
				{

					// For a renderer tab the selector's live object is switched to "<None>" and
					// given 100 ms before it is closed.
					dlg.MPDevice.DeviceSet("video", "<None>", "");
					Thread.Sleep(100);
					dlg.MPDevice.ObjectClose();
					dlg.MPDevice = null;
				}
				catch
				{
					//ignored
				}

				if (dlg.Renderer != null)
					dlg.Renderer.ObjectNameSet(string.Format("tab{0}", _tabCounter));
			}

			//Добавление UI элемента, связанного с данными
			TabItem tttab = new TabItem
			{
				Name = string.Format("tab{0}", _tabCounter),
				HorizontalContentAlignment = HorizontalAlignment.Stretch,
				HeaderTemplate = tabDynamic.FindResource("TabHeader") as DataTemplate,
				ToolTip = ""
			};
			tttab.ToolTipOpening += tttab_ToolTipOpening;
			tttab.Header = deviceType;
			tttab.Uid = deviceType + BoolToInt(dlg.isRenderer);
			var img = new BitmapImage();
			img.BeginInit();
			img.UriSource = new Uri("pack://application:,,,/BrinoVio;component/Resources/" + deviceClass + ".png");
			img.EndInit();
			SetIsValuePassed(tttab, img);
			if (deviceClass != "Playlist")
			{
				SetDevType(tttab, BoolToStr(dlg.isRenderer));
			}

			//Добавление вкладки в общую коллекцию
			_tabItems.Insert(index - 1, tttab);
			licenseTimer_Tick(null, null);
			ReCalculateWidth();

			GeneralControl tmpControl = new GeneralControl();
			tmpControl.GCDiskFullCapture += tmpControl_GCDiskFullCapture;
			tmpControl.GCStartCaptureControl += tmpControl_GCStartCaptureControl;
			tmpControl.MainUpdateTemplate += _tmpControl_MainUpdateTemplate;
			tmpControl.CloseTabError += tmpControl_CloseTabError;
			tmpControl.RemoveUnusedTabs(dlg.isRenderer, deviceClass);

			if (dlg.isRenderer)
			{
				if (dlg.MPDevice != null)
					dlg.MPDevice.ObjectClose();

				Thread th = new Thread(() => FillControl(tttab, null, dlg.Renderer, tmpControl, dlg.isRenderer, false, ""))
				{
					Name = "FillControl"
				};
				th.Start();
			}
			else
			{
				if (dlg.Renderer != null)
					dlg.Renderer.ObjectClose();
				Thread th = new Thread(() => FillControl(tttab, dlg.MPDevice, null, tmpControl, dlg.isRenderer, false, ""))
				{
					Name = "FillControl"
				};
				th.Start();

			}
		}

		/// <summary>
		/// Moves the license aside as a reactivation copy so the next start runs without it;
		/// RestoreLicense moves it back. Copy and delete failures are ignored independently.
		/// </summary>
		private void CopyLicense()
		{
			string commonSettingsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrinoVio");
			commonSettingsPath = StaticClass.CheckDir(commonSettingsPath);
			string licensePath = System.IO.Path.Combine(commonSettingsPath, "License.dtl");
			if (!File.Exists(licensePath))
				return;

			string licensePath1 = System.IO.Path.Combine(commonSettingsPath, "License_reactivation.dtl");

			try
			{
				File.Copy(licensePath, licensePath1, true);
			}
			catch (Exception)
			{
				//ignored
			}

			try
			{
				File.Delete(licensePath);
			}
			catch (Exception)
			{
				//ignored
			}
		}

		/// <summary>
		/// Builds the rich tooltip only for tabs that are not selected. On the selected tab,
		/// marking the event handled keeps its tooltip from opening, and the "+" tab keeps its
		/// plain text.
		/// </summary>
		private void tttab_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			_tab = sender as TabItem;
			if (_tab == null)
				return;

			if (Equals(_tab, _tabAdd))
				return;

			if (!Equals(tabDynamic.SelectedItem, _tab))
			{
				try
				{
					ToolTipClass tmp = ((GeneralControl)_tab.Content).GetInformation();
					ToolTipControl tmptt = new ToolTipControl();
					tmptt.SetSource(tmp.SourceImage, tmp.SourceInfo);
					_tab.ToolTip = tmptt;
				}
				catch
				{
					// ignored
				}
			}
			else
			{
				e.Handled = true;
			}
		}

		private void tabDynamic_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;
			// Selection events bubbling from controls inside a tab have a non-TabControl original
			// source and are ignored.
			var tabControl = e.OriginalSource as TabControl;
			if (tabControl == null)
				return;

			TabItem mdl = tabDynamic.SelectedItem as TabItem;

			if (mdl == null)
				return;

			// Selecting "+" or a tab still loading reverts to the previous tab, with the handler
			// detached so the revert does not run this method again.
			GeneralControl genCtrl = mdl.Content as GeneralControl;
			if (genCtrl == null)
			{
				tabDynamic.SelectionChanged -= tabDynamic_SelectionChanged;
				tabDynamic.SelectedItem = _previousTab;
				tabDynamic.SelectionChanged -= tabDynamic_SelectionChanged;
				tabDynamic.SelectionChanged += tabDynamic_SelectionChanged;
				return;
			}

			// With the pause option on, leaving a tab toggles its playlist with FilePlayPause
			// before the new tab is remembered.
			if (MainSettings.IsPausePlaylistOnSwitch == "True" && _previousTab != mdl)
				(_previousTab?.Content as GeneralControl)?.MainPlaylist?.FilePlayPause(0);
			_previousTab = (TabItem)tabDynamic.SelectedItem;


			try
			{
				// Only the selected tab keeps its audio, and unselected tabs also lose any open
				// full-screen window.
				foreach (TabItem tabItem in _tabItems)
				{
					GeneralControl tmp = tabItem.Content as GeneralControl;
					if (tmp != null)
					{
						if (tabItem.IsSelected)
						{
							tmp.UnMuteMelement();
						}
						else
						{
							tmp.MuteMelement();
							try
							{
								if (tmp.FullScreen != null)
									tmp.FullScreen.Close();
							}
							catch
							{

							}
						}
					}
				}
			}

			catch (Exception)
			{
			}
		}

		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			Debug.WriteLine("test");
			int idx = tabDynamic.SelectedIndex;
			Button value = sender as Button;

			if (value == null)
				return;
			Debug.WriteLine("Clicked");

			if (value.CommandParameter == null)
				return;

			string tabName = value.CommandParameter.ToString();
			// Tabs are found by their "tab{N}" Name carried in the button's CommandParameter.
			TabItem tmp = tabDynamic.Items.Cast<TabItem>().SingleOrDefault(i => i.Name.Equals(tabName));

			if (tmp == null)
				return;

			SendedStructure str = (SendedStructure)tmp.Tag;

			if (CustomMessage.Display(Properties.Resources.AreYouSureRemoveTab + Environment.NewLine + string.Format("'{0}'" + Properties.Resources.QuestionMark, tmp.Header), Properties.Resources.RemoveTab,
				Window.GetWindow(this)) != MessageBoxResult.OK)
				return;
			Debug.WriteLine("Answer");
			TabItem activeTab = tabDynamic.SelectedItem as TabItem;

			((GeneralControl)tmp.Content).AbortThread();
			Debug.WriteLine("AbortThread");
			GC.Collect();
			((GeneralControl)tmp.Content).ReleaseControls();
			Debug.WriteLine("ReleaseControls");
			GC.Collect();
			((GeneralControl)tmp.Content).CollectCapturedFiles();
			Debug.WriteLine("CollectCapturedFiles");
			GC.Collect();
			((GeneralControl)tmp.Content).PlaybackController.PlaylisTimeline.StopTimeline();
			Debug.WriteLine("StopTimeline");
			GC.Collect();
			Debug.WriteLine("Collected");
			CloseContentObjects(str);

			// When the removed tab was the active one, the tab before it is selected; index 0 is
			// used when it was first.
			if (activeTab == null || activeTab.Equals(tmp))
			{

				_tabItems.Remove(tmp);
				licenseTimer_Tick(null, null);
				ReCalculateWidth();
				if (idx > 0) tabDynamic.SelectedIndex = idx - 1;
				else tabDynamic.SelectedIndex = 0;

				// Only "+" is left, so CloseOnLastTab decides between closing the window and
				// prompting for a new device.
				if (_tabItems.Count < 2)
				{
					if (MainSettings.CloseOnLastTab == "True")
						Close();
					else
						AddTabItem();
				}

			}
			else
			{
				_tabItems.Remove(tmp);
				licenseTimer_Tick(null, null);
				ReCalculateWidth();
				if (_tabItems.Count < 2)
				{
					if (MainSettings.CloseOnLastTab == "True")
						Close();
					else
						AddTabItem();
				}
			}
		}

		/// <summary>
		/// Each object is closed in its own try, so one failure does not leave the others open;
		/// only the live object also has its COM reference released.
		/// </summary>
		private void CloseContentObjects(SendedStructure tmp)
		{
			#region Playback

			try { if (tmp.Writer != null) tmp.Writer.ObjectClose(); }
			catch { }
			try { if (tmp.Live != null) { tmp.Live.ObjectClose(); Marshal.ReleaseComObject(tmp.Live); } }
			catch { }
			try { if (tmp.Renderer != null) tmp.Renderer.ObjectClose(); }
			catch { }
			try { if (tmp.Playlist != null) tmp.Playlist.ObjectClose(); }
			catch { }
			#endregion
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			App.splashScreen.LoadComplete();
			// The splash screen is dropped here; SetDefaultDevice, which also writes to it, is not
			// called again after load.
			App.splashScreen = null;
			GC.Collect();
			//Закрытие сплеш-скрина и вызов GC
			ReCalculateWidth();
			Activate();
			// Toggling Topmost brings the window in front of other windows without leaving it
			// always on top.
			Topmost = true;
			Topmost = false;
			Focus();

			manager = new TabControlDragDropManager(tabDynamic);
		}


		#endregion

		#region Support methods
		/// <summary>
		/// Prefers a live video device: the first one that accepts DeviceSet wins, and real devices
		/// are probed with a start, a 300 ms pause and a close. The first accepted ext_audio and
		/// line-in devices are then set, audio is fixed at 16 channels at 48000 Hz, and the current
		/// video format is re-applied. Only when there are no video devices is a renderer tried. It
		/// returns true only when a renderer was set.
		/// </summary>
		private bool SetDefaultDevice(ref MLiveClass live, ref MRendererClass renderer)
		{
			var isRender = false;
			int count;
			string activeName = "";
			string param;
			live = new MLiveClass();

			live.DeviceGetCount(0, "video", out count);
			if (count > 0)
			{

				live.ObjectNameSet(_tab.Name);
				for (int i = 0; i < count; i++)
				{
					
					live.DeviceGetByIndex(0, "video", i, out activeName, out param);
					try
					{
						live.DeviceSet("video", activeName, "");
						// The "<None>" device is accepted without a start probe, since it has no
						// hardware to open.
						if (activeName == "<None>")
						{
							activeName = Properties.Resources.PlaylistOnlyMode;
						}
						else
						{
							live.ObjectStart(null);
							Thread.Sleep(300);
							live.ObjectClose();
						}
						App.splashScreen.AddMessage(Properties.Resources.SplashInitDevice + activeName);
					}
					catch
					{
						continue;
					}
					break;
				}

				#region Set audio input
				live.DeviceGetCount(0, "ext_audio", out count);
				if (count > 0)
				{
					for (int i = 0; i < count; i++)
					{
						live.DeviceGetByIndex(0, "ext_audio", i, out activeName, out param);
						try
						{
							live.DeviceSet("ext_audio", activeName, "");
						}
						catch
						{
							continue;
						}
						break;
					}
				}
				#endregion

				#region Set Line In Device
				live.DeviceGetCount(0, "video::line-in", out count);
				if (count > 0)
				{
					for (int i = 0; i < count; i++)
					{
						live.DeviceGetByIndex(0, "video::line-in", i, out activeName, out param);
						try
						{
							live.DeviceSet("video::line-in", activeName, "");
						}
						catch
						{
							continue;
						}
						break;
					}
				}
				#endregion
				#region Set Audio Format
				M_AUD_PROPS aud = new M_AUD_PROPS
				{
					nChannels = 16,
					nTrackSplitBits = 0,
					nBitsPerSample = 16,
					nSamplesPerSec = 48000
				};
				try
				{
					live.FormatAudioSet(eMFormatType.eMFT_Input, ref aud);
				}
				catch
				{
				}
				#endregion
				#region Set Video Format

				M_VID_PROPS vidProps = new M_VID_PROPS();
				int formatIndex = 0;
				string formatName = string.Empty;


				try
				{

					live.FormatVideoGet(eMFormatType.eMFT_Input, out vidProps, out formatIndex, out formatName);
					live.FormatVideoSet(eMFormatType.eMFT_Input, ref vidProps);
				}
				catch
				{
					//ignored
				}
				#endregion
			}
			else
			{

				renderer = new MRendererClass();



				#region Set renderer device

				renderer.DeviceGetCount(0, "renderer", out count);
				if (count > 0)
				{
					for (int i = 0; i < count; i++)
					{
						renderer.DeviceGetByIndex(0, "renderer", i, out activeName, out param);
						try
						{
							renderer.DeviceSet("renderer", activeName, "");
							App.splashScreen.AddMessage(Properties.Resources.SplashInitDevice + activeName);
							isRender = true;
						}
						catch
						{
							continue;
						}
						break;
					}
				}
				else
				{
					// No video inputs and no renderers at all: the user is told and the process
					// ends.
					CustomMessage.Display(Properties.Resources.NoDevices, true, false);
					Environment.Exit(0);
				}
				#endregion
			}

			return isRender;
		}

		#endregion

		/// <summary>
		/// A template change reported by one tab makes every tab refresh its capture configuration
		/// list.
		/// </summary>
		private void _tmpControl_MainUpdateTemplate(object sender, RoutedEventArgs e)
		{
			foreach (TabItem tabItem in _tabItems)
			{
				GeneralControl tmp = tabItem.Content as GeneralControl;
				if (tmp != null)
				{
					tmp.UpdateCaptureConfigList();
				}
			}
		}

		private void ButtonAbout_Click(object sender, RoutedEventArgs e)
		{
			About aboutDlg = new About(this);
			aboutDlg.ShowDialog();
		}


		#endregion

		#region Multiview
		/// <summary>
		/// The multiview opens only if it accepts the current tabs. Modal mode hides the main
		/// window, mutes all tabs and pauses the collector timer until the dialog closes. Non-modal
		/// mode shows it unowned and selects its chosen tab when it closes.
		/// </summary>
		private void ShowMultiview(object sender, RoutedEventArgs e)
		{
			mv = new NewMultiView(this);
			mv.SyncStart += mv_SyncStart;
			bool result = mv.SetControlledObject(_tabItems);
			if (result)
			{
				if (MainSettings.ModalMultiView == "True")
				{
					if (collectorTimer != null)
						collectorTimer.Stop();

					try
					{
						TabItem oldTab = (TabItem)tabDynamic.SelectedItem;
						GeneralControl oldItem = (GeneralControl)oldTab.Content;

						foreach (TabItem item in _tabItems)
						{
							GeneralControl tmp = item.Content as GeneralControl;
							if (tmp != null)
							{
								tmp.MuteMelement();
								try
								{
									if (tmp.FullScreen != null)
										tmp.FullScreen.Close();
								}
								catch
								{
									// ignored
								}
							}
						}

						Visibility = Visibility.Hidden;
						ShowInTaskbar = false;
						mv.ShowDialog();
						Visibility = Visibility.Visible;
						ShowInTaskbar = true;
						if (collectorTimer != null)
							collectorTimer.Start();

						// A non-negative Number is the tab picked in the multiview; the handler is
						// called once by hand with the subscription detached, so the selection
						// change is processed exactly once.
						if (mv.Number >= 0)
						{
							tabDynamic.SelectionChanged -= tabDynamic_SelectionChanged;
							tabDynamic.SelectedIndex = mv.Number;
							tabDynamic_SelectionChanged(tabDynamic, new SelectionChangedEventArgs(TabControl.SelectionChangedEvent, new object[0], new object[0]) { Source = tabDynamic });
							tabDynamic.SelectionChanged += tabDynamic_SelectionChanged;

						}
						else
						{
							// No tab was picked, so the tab that was active before gets its audio
							// back.
							oldItem.UnMuteMelement();
						}
					}
					catch
					{
						// ignored
					}
				}
				else
				{
					try
					{
						mv.Owner = null;
						mv.Closed += (s, a) =>
						{
							if (((NewMultiView)s).Number >= 0)
								tabDynamic.SelectedIndex = ((NewMultiView)s).Number;
						};

						mv.Show();
					}
					catch
					{
						// ignored
					}
				}
                
            }
			else
			{
				CustomMessage.Display(Properties.Resources.MultiviewError, Window.GetWindow(this));
			}
		}
		#endregion

		#region Capturing Control

		private void mv_SyncStart(object sender, RoutedEventArgs e)
		{
			StartCapturingAll(null, null);
		}


		private void StartCapturingAll(object sender, RoutedEventArgs e)
		{
			SyncStartStopMethod(null, null);
		}

		private void SyncStartStopMethod(object sender, ExecutedRoutedEventArgs e)
		{
			IsDiskFull = 0;
			// Only tabs whose live object reports running take part. Tabs where the state query
			// throws, such as those without a live object, are left out.
			ObservableCollection<TabItem> stTabItems = new ObservableCollection<TabItem>();
			foreach (TabItem item in _tabItems)
			{
				GeneralControl tmp = item.Content as GeneralControl;
				if (tmp != null)
				{
					try
					{
						eMState state;
						tmp.MainLiveClass.ObjectStateGet(out state);
						if (state == eMState.eMS_Running)
							stTabItems.Add(item);
					}
					catch (Exception)
					{
						// ignored
					}
					
				}
			}

			

			if (!isSynchronized)
			{
				Window tmpWnd = mv != null ? Window.GetWindow(mv) : Window.GetWindow(this);
				if (stTabItems.Count == 0)
				{
					CustomMessage.Display(Properties.Resources.AllDevicesPlayback, tmpWnd);
					if (syncScheduleTimer != null)
						syncScheduleTimer.Stop();
					return;
				}



				//Проверки на готовность всех устройств и на выполнения мультивывода
				List<string> results = new List<string>();
				// Every participating tab must be ready, must not be multicapturing and must write
				// to a distinct output name. The first failure shows a message, stops the schedule
				// timer and aborts the start.
				foreach (TabItem tab in stTabItems)
				{
					if (!string.IsNullOrEmpty(tab.Header.ToString()))
					{
						bool ready = ((GeneralControl)tab.Content).CheckIsReady();
						if (!ready)
						{
							CustomMessage.Display(tab.Header + " " + Properties.Resources.TabNotReadySync + Environment.NewLine + Properties.Resources.CheckDestinationCapturing, tmpWnd);
							if (syncScheduleTimer != null)
								syncScheduleTimer.Stop();
							return;	
						}

						bool multicapturing = ((GeneralControl)tab.Content).CheckIsMulticapturing();
						if (multicapturing)
						{
							CustomMessage.Display(tab.Header + " " + Properties.Resources.TabNotReadySync + Environment.NewLine + Properties.Resources.MultiCapturingIsOpen, tmpWnd);
							if (syncScheduleTimer != null)
								syncScheduleTimer.Stop();
							return;
						}
						string compareToResults = ((GeneralControl)tab.Content).GetOutputName();
						if (results.Contains(compareToResults))
						{
							CustomMessage.Display(Properties.Resources.SameDestinationCapturing + Environment.NewLine + Properties.Resources.UseDifferentDestinations, tmpWnd);
							if (syncScheduleTimer != null)
								syncScheduleTimer.Stop();
							return;
						}
						else
						{
							results.Add(compareToResults);
						}
					}
				}




				_mObjSync = new MSyncClass();
				// The sync count is set to the number of running tabs, and frames are skipped
				// while the plugin is added and capture starts on each tab; skipping is turned off
				// once all have started.
				_mObjSync.EnableBreaksControl(0);
                _mObjSync.SyncSetCount(stTabItems.Count);
                _mObjSync.SkipFrames(1);
                foreach (TabItem item in stTabItems.Where(tabItem => !string.IsNullOrEmpty(tabItem.Header.ToString())))
                {
                    ((GeneralControl) item.Content).AddSyncPlugin(_mObjSync);
                }
				foreach (TabItem item in stTabItems.Where(tabItem => !string.IsNullOrEmpty(tabItem.Header.ToString())))
				{
					((GeneralControl)item.Content).StartCapturing();
				}
				_mObjSync.SkipFrames(0);
				// With IsSyncStop "False", only the start is synchronized: after 2 s the count is
				// reset on another thread and the state stays unsynchronized, so the tabs are
				// stopped one by one.
				if (MainSettings.IsSyncStop == "False")
				{
					Thread tmp = new Thread(DisableSync) { Name = "DeSyncCapturing" };
					tmp.Start();
					isSynchronized = false;
				}
				else
				{
					// In stop-on-command mode the button becomes a stop button and each tab's own
					// controls are disabled until the synchronized stop.
					SyncStartStopButton.Header = Properties.Resources.SyncStopforAll;
					isSynchronized = true;
					IsSyncOK = true;
					try
					{
						if(mv != null)
							mv.UpdateSyncButton();
					}
					catch
					{
						// ignored
					}
					foreach (TabItem item in stTabItems.Where(tabItem => !string.IsNullOrEmpty(tabItem.Header.ToString())))
					{
						((GeneralControl)item.Content).DisableWhileSyncCapturing();
					}
				}

			}
			else
			{
				//Остановка синхронизации
				SyncStartStopButton.Header = Properties.Resources.SyncStartButtonContent;
				isSynchronized = false;
				IsSyncOK = false;
				try
				{
					mv.UpdateSyncButton();
				}
				catch
				{
					// ignored
				}
				// Stopping mirrors the start: skip frames, stop every running tab, re-enable their
				// controls, reset the count and detach the plugin.
				_mObjSync.SkipFrames(1);
				foreach (TabItem item in stTabItems.Where(tabItem => !string.IsNullOrEmpty(tabItem.Header.ToString())))
				{
					((GeneralControl)item.Content).StopCapturing();
				}
				
				foreach (TabItem item in stTabItems.Where(tabItem => !string.IsNullOrEmpty(tabItem.Header.ToString())))
				{
					((GeneralControl)item.Content).EnableAfterSyncCapturingOver();
				}
				_mObjSync.SyncSetCount(0);
				if (syncScheduleTimer != null)
					syncScheduleTimer.Stop();

				foreach (TabItem item in stTabItems.Where(tabItem => !string.IsNullOrEmpty(tabItem.Header.ToString())))
				{
					((GeneralControl)item.Content).RemoveSyncplugin(_mObjSync);
				}
			}
		}

		/// <summary>
		/// Runs on its own thread so the 2 s wait does not block the UI.
		/// </summary>
		private void DisableSync()
		{
			Thread.Sleep(2000);
			_mObjSync.SyncSetCount(0);
		}

		#endregion

		#region CloseAllObjects
		//Вызывается при закрытии окна - Утечки памяти
		private void CloseAllBeforeCloseThis(object sender, CancelEventArgs e)
		{

			#region Close All Other Stuff

			try
			{
				if (mv != null)
					mv.Close();
			}
			catch
			{
				// ignored
			}
			#endregion

			// The session is saved first, while device objects are still open, because
			// CollectSavedSettings queries their current devices and formats.
			CollectSavedSettings();

			foreach (TabItem tab in _tabItems)
			{
				GeneralControl tmp = (GeneralControl)tab.Content;
				if (tmp != null)
				{
					try
					{
						tmp.AbortThread();
						GC.Collect();
						tmp.CollectCapturedFiles();
						GC.Collect();
						tmp.PlaybackController.PlaylisTimeline.StopTimeline();
						GC.Collect();
					}
					catch
					{
						// ignored
					}
				}
			}
			var items = from tabItem in _tabItems
						   select tabItem.Content
						   into item
						   let tmp = item as GeneralControl
						   where tmp != null
						   select tmp
						   into gc
						   where gc.FullScreen != null
						   select gc;
			foreach (var item in items)
			{
				item.FullScreen.Close();
			}

			foreach (TabItem tab in _tabItems)
			{
				try
				{
					SendedStructure tmp = (SendedStructure)tab.Tag;
					if (tmp == null)
						continue;

					// Media objects of each tab are closed on a separate thread per tab.
					Thread th = new Thread(() => CloseContentObjects(tmp))
					{
						Name = "CloseTab"
					};
					th.Start();
				}
				catch
				{
					// ignored
				}


			}
		}

		#endregion

		#region UI & User interaction events

		private void GeneralSettings_OnClick(object sender, RoutedEventArgs e)
		{
			SettingsWindow settingsWindow = new SettingsWindow { Owner = this };
			settingsWindow.ShowDialog();
		}

		private void btnSetDevice_Click(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			if (button == null)
				return;

			// Looks the tab up by the Name carried in the button's CommandParameter.
			string tabName = button.CommandParameter.ToString();
			TabItem tabItem = tabDynamic.Items.Cast<TabItem>().SingleOrDefault(i => i.Name.Equals(tabName));

			if (tabItem == null)
				return;

			// Dropping the role digit from Uid gives the device name; playlist-only tabs open
			// playlist settings instead of the device selector.
			if (tabItem.Uid.Substring(0, tabItem.Uid.Length - 1) == Properties.Resources.PlaylistOnlyMode)
			{
				((GeneralControl)tabItem.Content).CallPlaylistSettings();
				return;
			}

			if (Equals(tabItem, _tabAdd))
				return;

			SendedStructure sourceStructure = (SendedStructure)tabItem.Tag;

			bool isRender = ((GeneralControl)tabItem.Content)._isRenderer;



			DeviceSelector dlg = new DeviceSelector
								 {
									 Owner = this,
									 isRenderer = isRender
								 };

			// The selector receives the tab's existing objects, so changes apply to the running
			// tab.
			dlg.SetUpdatedDevice(sourceStructure.Live, sourceStructure.Renderer);


			dlg.ShowDialog();
		}

		private void NewTab(object sender, ExecutedRoutedEventArgs e)
		{
			AddTabItem();
		}

		/// <summary>
		/// Also invoked with null arguments by tmpControl_CloseTabError. It acts on the selected
		/// tab and skips the ReleaseControls step that btnDelete_Click performs.
		/// </summary>
		private void CloseTab(object sender, ExecutedRoutedEventArgs e)
		{
			int idx = tabDynamic.SelectedIndex;
			TabItem mdl = (TabItem) tabDynamic.SelectedItem;
			if (mdl == null)
				return;

			if (CustomMessage.Display(Properties.Resources.AreYouSureRemoveTab + Environment.NewLine + string.Format("'{0}'" + Properties.Resources.QuestionMark, mdl.Header), Properties.Resources.RemoveTab,
				Window.GetWindow(this)) != MessageBoxResult.OK)
				return;

			SendedStructure str = (SendedStructure)mdl.Tag;
			TabItem activeTab = tabDynamic.SelectedItem as TabItem;

			((GeneralControl)mdl.Content).AbortThread();
			GC.Collect();
			((GeneralControl)mdl.Content).CollectCapturedFiles();
			GC.Collect();
			((GeneralControl)mdl.Content).PlaybackController.PlaylisTimeline.StopTimeline();
			GC.Collect();
			CloseContentObjects(str);


			if (activeTab == null || activeTab.Equals(mdl))
			{

				_tabItems.Remove(mdl);
				licenseTimer_Tick(null, null);
				ReCalculateWidth();
				if (idx > 0) tabDynamic.SelectedIndex = idx - 1;
				else tabDynamic.SelectedIndex = 0;

				if (_tabItems.Count < 2)
				{
					if (MainSettings.CloseOnLastTab == "True")
						Close();
					else
						AddTabItem();
				}

			}
			else
			{
				_tabItems.Remove(mdl);
				licenseTimer_Tick(null, null);
				ReCalculateWidth();
				if (_tabItems.Count < 2)
				{
					if (MainSettings.CloseOnLastTab == "True")
						Close();
					else
						AddTabItem();
				}
			}

		}

		private void AddFileToPlaylist(object sender, ExecutedRoutedEventArgs e)
		{
			TabItem mdl = tabDynamic.SelectedItem as TabItem;

			// Each playlist command acts on the selected tab only when that tab has a playlist.
			if (mdl == null || ((GeneralControl)mdl.Content).MainPlaylist == null) return;

			((GeneralControl)mdl.Content).ButtonAddFile_Click(null, null);
		}

		private void AddLiveToPlaylist(object sender, ExecutedRoutedEventArgs e)
		{
			TabItem mdl = tabDynamic.SelectedItem as TabItem;
			if (mdl == null || ((GeneralControl)mdl.Content).MainPlaylist == null) return;

			((GeneralControl)mdl.Content).ButtonAddLive_Click(null, null);
		}

		private void AddUrlToPlaylist(object sender, ExecutedRoutedEventArgs e)
		{
			TabItem mdl = tabDynamic.SelectedItem as TabItem;
			if (mdl == null || ((GeneralControl)mdl.Content).MainPlaylist == null) return;

			((GeneralControl)mdl.Content).ButtonAddUrl_Click(null, null);
		}

		private void AddListToPlaylist(object sender, ExecutedRoutedEventArgs e)
		{
			TabItem mdl = tabDynamic.SelectedItem as TabItem;
			if (mdl == null || ((GeneralControl)mdl.Content).MainPlaylist == null) return;

			((GeneralControl)mdl.Content).ButtonAddList_Click(null, null);
		}

		private void AddImagesToPlaylist(object sender, ExecutedRoutedEventArgs e)
		{
			TabItem mdl = tabDynamic.SelectedItem as TabItem;
			if (mdl == null || ((GeneralControl)mdl.Content).MainPlaylist == null) return;

			((GeneralControl)mdl.Content).ButtonAddCommand_Click(null, null);
		}

		private void SavePlaylist(object sender, ExecutedRoutedEventArgs e)
		{
			TabItem mdl = tabDynamic.SelectedItem as TabItem;

			if (mdl == null || ((GeneralControl)mdl.Content).MainPlaylist == null) return;

			((GeneralControl)mdl.Content).ButtonSavePlaylist_Click(null, null);
		}

		private void LoadPlaylist(object sender, ExecutedRoutedEventArgs e)
		{
			TabItem mdl = tabDynamic.SelectedItem as TabItem;

			if (mdl == null || ((GeneralControl)mdl.Content).MainPlaylist == null) return;

			((GeneralControl)mdl.Content).ButtonLoadPlaylist_Click(null, null);
		}

		private void GoToPlayback(object sender, ExecutedRoutedEventArgs e)
		{
			TabItem mdl = tabDynamic.SelectedItem as TabItem;

			try
			{
				// Live-only tabs have no playback page, so the shortcut does nothing on them.
				if (mdl != null && !((GeneralControl)mdl.Content).IsLiveOnly)
					((GeneralControl)mdl.Content).tabItemPlayback.IsSelected = true;
			}
			catch
			{
				// ignored
			}
		}

		private void GoToCapture(object sender, ExecutedRoutedEventArgs e)
		{
			TabItem mdl = tabDynamic.SelectedItem as TabItem;

			try
			{
				// Renderer tabs have no capture page, so the shortcut does nothing on them.
				if (mdl != null && !((GeneralControl)mdl.Content)._isRenderer)
					((GeneralControl)mdl.Content).tabItemCapture.IsSelected = true;
			}
			catch
			{
				// ignored
			}
		}

		private void GoToMisc(object sender, ExecutedRoutedEventArgs e)
		{
			TabItem mdl = tabDynamic.SelectedItem as TabItem;

			try
			{
				if (mdl != null)
					((GeneralControl)mdl.Content).MiscTabItem.IsSelected = true;
			}
			catch (Exception)
			{
				// ignored
			}
		}

		private void GoToTitle(object sender, ExecutedRoutedEventArgs e)
		{
			TabItem mdl = tabDynamic.SelectedItem as TabItem;

			try
			{
				if (mdl != null && ((GeneralControl)mdl.Content).MainPlaylist != null)
					((GeneralControl)mdl.Content).tabItemTitleDisplay.IsSelected = true;
			}
			catch
			{
				// ignored
			}
		}

		private void MenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			// Opens a fixed support web address with the system's default handler.
			Process.Start(new ProcessStartInfo("http://www.vendor.example/support/"));
		}

		/// <summary>
		/// Snapshot of one tab's header and media objects that GetTabs hands out.
		/// </summary>
		public class InternalTab
		{
			public string Header;
			public MPlaylistClass Playlist;
			public MLiveClass Live;
			public MRendererClass Renderer;
		}

		/// <summary>
		/// Static so other windows can list the tabs; items without a GeneralControl, such as "+",
		/// are skipped.
		/// </summary>
		public static List<InternalTab> GetTabs()
		{
			List<InternalTab> tabs = new List<InternalTab>();
			foreach (TabItem item in _tabItems)
			{
				GeneralControl tmp = item.Content as GeneralControl;

				if (tmp == null)
					continue;

				InternalTab tab = tmp.GetTab();
				tab.Header = item.Header.ToString();
				tabs.Add(tab);
			}
			return tabs;
		}

		private void ShowHotKeyWindow(object sender, RoutedEventArgs e)
		{
			HotKeyWindow hotKeyWindow = new HotKeyWindow {Owner = this};
			hotKeyWindow.SetSourceHotKeys();
			hotKeyWindow.ShowDialog();
		}

		private void ShowPropertiesClick(object sender, RoutedEventArgs e)
		{
			MenuItem item = sender as MenuItem;
			if (item == null)
				return;

			// The tab is found by walking up from the element the context menu was opened on.
			DependencyObject producer = ((ContextMenu)item.Parent).PlacementTarget;
			var nullableActive = StaticClass.FindParent<TabItem>(producer);

			if (nullableActive == null)
				return;

			if (Equals(nullableActive, _tabAdd))
				return;

			tabDynamic.SelectedItem = nullableActive;

			if (nullableActive.Uid.Substring(0, nullableActive.Uid.Length - 1) == Properties.Resources.PlaylistOnlyMode)
			{
				((GeneralControl)nullableActive.Content).CallPlaylistSettings();
				return;
			}

			SendedStructure sourceStructure = (SendedStructure)nullableActive.Tag;

			bool isRender = ((GeneralControl)nullableActive.Content)._isRenderer;

			DeviceSelector dlg = new DeviceSelector
								 {
									 Owner = this,
									 isRenderer = isRender
								 };

			dlg.SetUpdatedDevice(sourceStructure.Live, sourceStructure.Renderer);
			dlg.ShowDialog();
		}

		private void RenameTabClick(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			if (menuItem == null)
				return;

			DependencyObject producer = ((ContextMenu)menuItem.Parent).PlacementTarget;
			var nullabelActive = StaticClass.FindParent<TabItem>(producer);
			if (nullabelActive == null)
				return;

			if (Equals(nullabelActive, _tabAdd))
				return;

			// The tab is selected first because the edit block is then looked up through the
			// selected item.
			tabDynamic.SelectedItem = nullabelActive;
			try
			{
				TabItem active = (TabItem)tabDynamic.SelectedItem;
				// Takes the first ContentPresenter found depth-first, then the "MyBlock" element
				// from its template.
				ContentPresenter cp = FindVisualChild<ContentPresenter>(active);
				DataTemplate dt = cp.ContentTemplate;

				EditableTextBlock tb = (EditableTextBlock)dt.FindName("MyBlock", cp);

				tb.IsInEditMode = true;


				// Removing before adding keeps a single PreviewMouseDown subscription, which ends
				// editing on a click outside the block.
				PreviewMouseDown -= SetFocusOnButton;
				PreviewMouseDown += SetFocusOnButton;
			}

			catch
			{
				//ignored
			}
		}

		private void CloseTabClick(object sender, RoutedEventArgs e)
		{
			// The index is captured before the confirmation dialog; the menu's target tab may
			// differ from the selected one.
			int idx = tabDynamic.SelectedIndex;

			MenuItem menuItem = sender as MenuItem;

			if (menuItem == null)
				return;

			DependencyObject producer = ((ContextMenu)menuItem.Parent).PlacementTarget;
			var mdlN = StaticClass.FindParent<TabItem>(producer);

			if (mdlN == null)
				return;

			SendedStructure str = (SendedStructure)mdlN.Tag;

			if (CustomMessage.Display(Properties.Resources.AreYouSureRemoveTab + Environment.NewLine + string.Format("'{0}'" + Properties.Resources.QuestionMark, mdlN.Header), Properties.Resources.RemoveTab,
				Window.GetWindow(this)) != MessageBoxResult.OK)
				return;

			TabItem activeTab = tabDynamic.SelectedItem as TabItem;

			((GeneralControl)mdlN.Content).AbortThread();
			GC.Collect();
			((GeneralControl)mdlN.Content).CollectCapturedFiles();
			GC.Collect();
			((GeneralControl)mdlN.Content).PlaybackController.PlaylisTimeline.StopTimeline();
			GC.Collect();
			CloseContentObjects(str);


			if (activeTab == null || activeTab.Equals(mdlN))
			{

				_tabItems.Remove(mdlN);
				licenseTimer_Tick(null, null);
				ReCalculateWidth();
				if (idx > 0) tabDynamic.SelectedIndex = idx - 1;
				else tabDynamic.SelectedIndex = 0;

				if (_tabItems.Count < 2)
				{
					if (MainSettings.CloseOnLastTab == "True")
						Close();
					else
						AddTabItem();
				}

			}
			else
			{
				_tabItems.Remove(mdlN);
				licenseTimer_Tick(null, null);
				ReCalculateWidth();
				if (_tabItems.Count < 2)
				{
					if (MainSettings.CloseOnLastTab == "True")
						Close();
					else
						AddTabItem();
				}
			}

		}

		private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			ReCalculateWidth();
		}

		/// <summary>
		/// Sums the tab widths; a tab not yet laid out (ActualWidth 0) counts as the first tab's
		/// width or else as 250. Widths are not touched while the control is under 100 pixels wide.
		/// </summary>
		private void ReCalculateWidth()
		{
			double lgt = 0;
			foreach (TabItem tbm in _tabItems)
			{
				if (tbm.ActualWidth > 0)
					lgt += tbm.ActualWidth;
				else if (_tabItems[0].ActualWidth > 0)
					lgt += _tabItems[0].ActualWidth;
				else
					lgt += 250;
			}

			if (tabDynamic.ActualWidth < 100)
				return;

			// 38 pixels are reserved for the "+" tab. Overflow gives each device tab an equal
			// share: for example, a control 1038 wide with five items gives (1038 - 38) / 4 = 250
			// each.
			if (lgt > (tabDynamic.ActualWidth - 38))
			{
				double res = (tabDynamic.ActualWidth - 38) / (_tabItems.Count - 1);
				// The "+" tab is recognized by its header's type name and keeps its own width.
				foreach (TabItem tbm in _tabItems.Where(tbm => tbm.Header.ToString() != "System.Windows.Shapes.Path"))
				{
					tbm.Width = res;
				}
			}
			else
			{
				foreach (TabItem tbm in _tabItems.Where(tbm => tbm.Header.ToString() != "System.Windows.Shapes.Path"))
				{
					tbm.Width = 250;
				}
			}
		}

		private void Activate_OnClick(object sender, RoutedEventArgs e)
		{
			// With no channel limit read, a reactivation copy is restored first if one exists, and
			// the user is only offered a restart.
			if (AvailableTabsNumber < 0)
			{
				if (RestoreLicense())
				{
					AskRestart();
					return;
				}
			}

			ActivateWindow serWin = new ActivateWindow {Owner = this};
			serWin.ShowDialog();

			if (serWin.isDeactivated)
			{
				AskRestart();
			}


			// A non-empty result from the activation window replaces License.dtl; it takes effect
			// after the restart.
			if (!string.IsNullOrEmpty(serWin.resultLicContent))
			{
				string commonSettingsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrinoVio");
				commonSettingsPath = StaticClass.CheckDir(commonSettingsPath);
				string licensePath = System.IO.Path.Combine(commonSettingsPath, "License.dtl");

				File.WriteAllText(licensePath, serWin.resultLicContent);

				AskRestart();

			}

		}

		/// <summary>
		/// Confirming saves the session, starts a new instance of the same executable and ends this
		/// process.
		/// </summary>
		private void AskRestart()
		{
			if (CustomMessage.Display(Properties.Resources.ActivationQuestionRestart,
				Properties.Resources.ActiovationQuestioHeader, Window.GetWindow(this)) == MessageBoxResult.OK)
			{
				CollectSavedSettings();
				Process.Start(Application.ResourceAssembly.Location);
				Environment.Exit(0);
			}
		}

		private bool RestoreLicense()
		{
			string commonSettingsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrinoVio");
			commonSettingsPath = StaticClass.CheckDir(commonSettingsPath);
			string licensePath1 = System.IO.Path.Combine(commonSettingsPath, "License_reactivation.dtl");
			if (File.Exists(licensePath1))
			{
				string licensePath = System.IO.Path.Combine(commonSettingsPath, "License.dtl");
				try
				{
					// Move fails if License.dtl already exists, which returns false and keeps the
					// copy.
					File.Move(licensePath1, licensePath);
				}
				catch (Exception)
				{
					return false;
				}


				try
				{
					// After a successful move the source no longer exists, and deleting a missing
					// file does not throw, so this normally returns true.
					File.Delete(licensePath1);
				}
				catch (Exception)
				{
					return false;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Depth-first search of the visual tree that returns the first descendant of the requested
		/// type, or null when there is none.
		/// </summary>
		TChildItem FindVisualChild<TChildItem>(DependencyObject obj)
	where TChildItem : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				if (child is TChildItem)
				{
					return (TChildItem)child;
				}
				else
				{
					TChildItem childOfChild = FindVisualChild<TChildItem>(child);
					if (childOfChild != null)
						return childOfChild;
				}
			}

			return null;
		}

		void SetFocusOnButton(object sender, MouseButtonEventArgs e)
		{
			try
			{
				TabItem active = (TabItem)tabDynamic.SelectedItem;
				ContentPresenter cp = FindVisualChild<ContentPresenter>(active);
				DataTemplate dt = cp.ContentTemplate;

				EditableTextBlock tb = (EditableTextBlock)dt.FindName("MyBlock", cp);

				// A click outside the edit block ends edit mode, and the handler then removes
				// itself.
				if (!tb.IsMouseOver && tb.IsInEditMode)
				{
					tb.IsInEditMode = false;
					PreviewMouseDown -= SetFocusOnButton;
				}

			}
			catch
			{
				//ignored
			}
		}

		/// <summary>
		/// Re-arms the outside-click handler each time the block gains focus, again avoiding a
		/// double subscription.
		/// </summary>
		private void MyBlock_OnGotFocused(object sender, RoutedEventArgs e)
		{
			PreviewMouseDown -= SetFocusOnButton;
			PreviewMouseDown += SetFocusOnButton;
		}

		private void ShowSyncCapturingScheduling(object sender, RoutedEventArgs e)
		{
			SyncCapturingSchedulingWindow schedulingWindow = new SyncCapturingSchedulingWindow();
			schedulingWindow.Owner = this;
			schedulingWindow.syncStartTime = syncStartTime;
			schedulingWindow.syncStopTime = syncStopTime;
			schedulingWindow.isSyncStart = isSyncStart;
			schedulingWindow.isSyncStop = isSyncStop;

            var result = schedulingWindow.ShowDialog();
            if (result == null || result.Value == false)
                return;
            // A scheduled run always uses stop-on-command mode, so the scheduled stop finds the
            // capture still synchronized.
            MainSettings.IsSyncStop = "True";
            syncStartTime = schedulingWindow.syncStartTime;
            syncStopTime = schedulingWindow.syncStopTime;
            isSyncStart = schedulingWindow.isSyncStart;
            isSyncStop = schedulingWindow.isSyncStop;
            if(syncScheduleTimer != null)
                syncScheduleTimer.Stop();
            // Any earlier schedule timer is stopped and replaced by a new one that polls once per
            // second.
            syncScheduleTimer = new DispatcherTimer(){Interval = new TimeSpan(0, 0, 0, 1)};
            syncScheduleTimer.Tick += syncScheduleTimer_Tick;
            syncScheduleTimer.Start();
            
		}

		/// <summary>
		/// Start and stop go through the same toggle. After a successful start, isSynchronized is
		/// true, so later ticks watch the stop time. A failed start stops this timer.
		/// </summary>
		private void syncScheduleTimer_Tick(object sender, EventArgs e)
		{
			if (!isSynchronized)
			{
				if (isSyncStart && DateTime.Now > syncStartTime)
				{
					SyncStartStopMethod(null, null);
				}
			}
			else
			{
				if (isSyncStop && DateTime.Now > syncStopTime)
				{
					SyncStartStopMethod(null, null);
				}
			}

		}

		private void MainWindow_OnClosed(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Writes one text block per device tab in a fixed line order that LoadingMainWindow parses
		/// by position; "+" is skipped because its Content is null. The blocks replace LastTabs and
		/// the settings are saved.
		/// </summary>
		private void CollectSavedSettings()
		{
			List<string> results = new List<string>();
			foreach (TabItem item in _tabItems)
			{
				GeneralControl tmp = (GeneralControl)item.Content;
				if (tmp == null)
					continue;

				string result = "";
				SendedStructure st = (SendedStructure)item.Tag;

				result += item.Header + Environment.NewLine;
				string name = null;
				string param = null;
				int index = 0;
				// A renderer block has four lines: header, "IsRenderer: 1", "Device:" and
				// "Playlist:".
				if (tmp._isRenderer)
				{
					st.Renderer.DeviceGet("renderer", out name, out param, out index);
					result += "IsRenderer: 1" + Environment.NewLine;
					result += "Device: " + name + Environment.NewLine;
					string playlistxml = string.Empty;
					if (st.Playlist != null)
						st.Playlist.PersistSaveToString("", out playlistxml, "");
					// Line breaks are stripped and 0x1F characters become spaces, so the playlist
					// XML stays on one line and keeps its index after the split.
					playlistxml = playlistxml.Replace(Environment.NewLine, "");
					playlistxml = playlistxml.Replace('\x1F', (char)32);
					result += "Playlist: " + playlistxml;
				}
				else
				{
					// Input blocks hold eleven lines in the order header, IsRenderer, Device,
					// Line-in, Format, Audio, ExtAudioChannels, Channels, LTC Enabled, LTC Device,
					// Playlist.
					result += "IsRenderer: 0" + Environment.NewLine;

					try
					{
						if (st.Live != null)
							st.Live.DeviceGet("video", out name, out param, out index);
					}
					catch (Exception)
					{
						// A query that throws writes an empty value, so the line stays in place
						// and later offsets still match.
						name = "";
					}
					result += "Device: " + name + Environment.NewLine;
					try
					{
						if (st.Live != null)
							st.Live.DeviceGet("video::line-in", out name, out param, out index);
					}
					catch (Exception)
					{
						name = "";
					}

					result += "Line-in: " + name + Environment.NewLine;

					M_VID_PROPS vidProps = new M_VID_PROPS();
					try
					{
						if (st.Live != null)
							st.Live.FormatVideoGet(eMFormatType.eMFT_Input, out vidProps, out index, out name);
					}
					catch (Exception)
					{
						index = 0;
					}
					// The stored value is the current input-format index, which the restore step
					// passes to FormatVideoGetByIndex.
					result += "Format: " + index + Environment.NewLine;

					try
					{
						if (st.Live != null)
							st.Live.DeviceGet("ext_audio", out name, out param, out index);
					}
					catch (Exception)
					{
						name = "";
					}

                    result += "Audio: " + name + Environment.NewLine;

					try
					{
						if (st.Live != null)
							st.Live.PropsGet("object::ext_audio.insert_to_channels", out param);
					}
					catch (Exception)
					{
						param = "";
					}
					result += "ExtAudioChannels: " + param + Environment.NewLine;

					try
					{
						if (st.Live != null)
							st.Live.PropsGet("object::audio_channels", out param);
					}
					catch (Exception)
					{
						param = "";
					}
					result += "Channels: " + param + Environment.NewLine;

					try
					{
						if (st.Live != null)
							st.Live.PropsGet("object::ltc.enabled", out param);
					}
					catch (Exception)
					{
						param = "";
					}
					result += "LTC Enabled: " + param + Environment.NewLine;

					try
					{
						if (st.Live != null)
							st.Live.PropsGet("object::ltc.audio_device", out param);
					}
					catch (Exception)
					{
						param = "";
					}
					
					result += "LTC Device: " + param + Environment.NewLine;
					string playlistxml = string.Empty;
					try
					{
						if (st.Playlist != null)
							st.Playlist.PersistSaveToString("", out playlistxml, "");
						playlistxml = playlistxml.Replace(Environment.NewLine, "");
						playlistxml = playlistxml.Replace('\x1F', (char)32);
					}
					catch
					{
						// ignored
					}
					result += "Playlist: " + playlistxml;
				}

				results.Add(result);
			}

			MainSettings.LastTabs = results;
			MainSettings.Save();
		}
		#endregion
	}
}
