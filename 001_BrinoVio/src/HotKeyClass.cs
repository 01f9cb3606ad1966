/*
 * Holds the application's keyboard shortcuts as 25 static WPF routed commands, gives each one a
 * hard-coded default key gesture, and saves the user's choices as a list of gesture strings in the
 * application settings. The expected call order is InitializeHotKeyName to create the commands,
 * assignment of MainWindowHotkeyList, SetGestures to fill that list, then LoadHotKeys. Loading and
 * saving match entries by position only. Item i of the stored string list belongs to item i of
 * MainWindowHotkeyList, whose order SetGestures fixes and which the hard-coded indexes 0 to 24 in
 * LoadHotKeys repeat. ResetToDefault and the catch blocks in LoadHotKeys carry the same default
 * gestures.
 */
using System.Collections.Generic;
using System.Windows.Input;
using BrinoVio.Properties;

namespace BrinoVio
{
    /// <summary>
    /// All members are static, so a single set of commands and gestures is shared across the
    /// process, and any gesture change made here is seen by every user of these command objects.
    /// </summary>
    public static class HotKeyClass
    {
        /// <summary>
        /// Each command field stays null until InitializeHotKeyName runs. SetGestures, LoadHotKeys
        /// and ResetToDefault all dereference these fields, so they must be called after it.
        /// </summary>
        public static RoutedCommand SyncStopStartCommand;
        public static RoutedCommand NewTabCommand;
        public static RoutedCommand CloseTabCommand;
        public static RoutedCommand AboutCommand;
        public static RoutedCommand MultiviewCommand;
        public static RoutedCommand SettingsCommand;
        public static RoutedCommand FileCommand;
        public static RoutedCommand LiveCommand;
        public static RoutedCommand UrlCommand;
        public static RoutedCommand PlaylistCommand;
        public static RoutedCommand ImagesCommand;
        public static RoutedCommand SavePlaylistCommand;
        public static RoutedCommand LoadPlaylistCommand;
        public static RoutedCommand GoToPlaybackTab;
        public static RoutedCommand GotoCaptureTab;
        public static RoutedCommand GoToMisCommand;
        public static RoutedCommand GoToTitleDisplayCommand;
        /// <summary>
        /// The eight File commands from here on take stored positions 17 to 24. Adding a command
        /// anywhere in this set means updating SetGestures, the LoadHotKeys indexes and
        /// ResetToDefault together.
        /// </summary>
        public static RoutedCommand FilePlayPause;
        public static RoutedCommand FileFrameForward;
        public static RoutedCommand FileFrameBack;
        public static RoutedCommand FileGoToInPoint;
        public static RoutedCommand FileGoToOutPoint;
        public static RoutedCommand FileUseInPoint;
        public static RoutedCommand FileUseOutPoint;
        public static RoutedCommand FileFrameCatch;

        /// <summary>
        /// This class never creates the list, so a list must be assigned before SetGestures adds to
        /// it. Its order gives each command its position in the saved settings list, and its Count
        /// is the length LoadHotKeys expects the stored list to have.
        /// </summary>
        public static List<RoutedCommand> MainWindowHotkeyList;

        /// <summary>
        /// Replaces every command field with a new RoutedCommand named from the Resources strings,
        /// with int as owner type. Calling it again after SetGestures leaves the list holding the
        /// earlier instances, so the list and the fields would no longer refer to the same command
        /// objects.
        /// </summary>
        public static void InitializeHotKeyName()
        {
            // A newly constructed command has an empty InputGestures collection. It gets its
            // gesture only later, from ResetToDefault or LoadHotKeys.
            SyncStopStartCommand = new RoutedCommand(Resources.SyncStartStop, typeof(int));
            NewTabCommand = new RoutedCommand(Resources.OpenNewDevice, typeof(int));
            CloseTabCommand = new RoutedCommand(Resources.CloseCurrentTab, typeof(int));
            AboutCommand = new RoutedCommand(Resources.OpenAboutWindow, typeof(int));
            MultiviewCommand = new RoutedCommand(Resources.OpenMultiview, typeof(int));
            SettingsCommand = new RoutedCommand(Resources.OpenGeneralSettings, typeof(int));
            FileCommand = new RoutedCommand(Resources.AddFiletoPlaylist, typeof(int));
            LiveCommand = new RoutedCommand(Resources.AddLiveSourcetoPlaylist, typeof(int));
            UrlCommand = new RoutedCommand(Resources.AddUrlToPlaylist, typeof(int));
            PlaylistCommand = new RoutedCommand(Resources.AddSubplaylisttoPlaylist, typeof(int));
            ImagesCommand = new RoutedCommand(Resources.AddImageSequencetoPlaylist, typeof(int));
            SavePlaylistCommand = new RoutedCommand(Resources.SavePlaylist, typeof(int));
            LoadPlaylistCommand = new RoutedCommand(Resources.LoadPlaylist, typeof(int));
            GoToPlaybackTab = new RoutedCommand(Resources.GotoPlaybackTab, typeof(int));
            GotoCaptureTab = new RoutedCommand(Resources.GotoCaptureTab, typeof(int));
            GoToMisCommand = new RoutedCommand(Resources.GotoMiscellaneousTab, typeof(int));
            GoToTitleDisplayCommand = new RoutedCommand(Resources.GotoTitleDisplayTab, typeof(int));
            FilePlayPause = new RoutedCommand(Resources.FilePlayPause, typeof(int));
            FileFrameForward = new RoutedCommand(Resources.FileFrameForward, typeof(int));
            FileFrameBack = new RoutedCommand(Resources.FileFrameBack, typeof(int));
            FileGoToInPoint = new RoutedCommand(Resources.FileGotoInpoint, typeof(int));
            FileGoToOutPoint = new RoutedCommand(Resources.FileGotoOutpoint, typeof(int));
            FileUseInPoint = new RoutedCommand(Resources.FileUsecurrentpositionasInpoint, typeof(int));
            FileUseOutPoint = new RoutedCommand(Resources.FileUsecurrentpositionasOutpoint, typeof(int));
            FileFrameCatch = new RoutedCommand(Resources.FileCatchtheframe, typeof(int));
        }

        /// <summary>
        /// Assigns no gestures. It appends the 25 commands to MainWindowHotkeyList in the order
        /// that fixes their stored positions. A second call appends them again and doubles Count to
        /// 50, after which LoadHotKeys would see a stored list of 25 as mismatched and overwrite it
        /// with defaults.
        /// </summary>
        public static void SetGestures()
        {
            // Position 0. This order must stay identical to the commandlist indexes used in
            // LoadHotKeys, or a saved gesture would be applied to the wrong command.
            MainWindowHotkeyList.Add(SyncStopStartCommand);
            MainWindowHotkeyList.Add(NewTabCommand);
            MainWindowHotkeyList.Add(CloseTabCommand);
            MainWindowHotkeyList.Add(AboutCommand);
            MainWindowHotkeyList.Add(MultiviewCommand);
            MainWindowHotkeyList.Add(SettingsCommand);
            MainWindowHotkeyList.Add(FileCommand);
            MainWindowHotkeyList.Add(LiveCommand);
            MainWindowHotkeyList.Add(UrlCommand);
            MainWindowHotkeyList.Add(PlaylistCommand);
            MainWindowHotkeyList.Add(ImagesCommand);
            MainWindowHotkeyList.Add(SavePlaylistCommand);
            MainWindowHotkeyList.Add(LoadPlaylistCommand);
            MainWindowHotkeyList.Add(GoToPlaybackTab);
            MainWindowHotkeyList.Add(GotoCaptureTab);
            MainWindowHotkeyList.Add(GoToMisCommand);
            MainWindowHotkeyList.Add(GoToTitleDisplayCommand);
            MainWindowHotkeyList.Add(FilePlayPause);
            MainWindowHotkeyList.Add(FileFrameForward);
            MainWindowHotkeyList.Add(FileFrameBack);
            MainWindowHotkeyList.Add(FileGoToInPoint);
            MainWindowHotkeyList.Add(FileGoToOutPoint);
            MainWindowHotkeyList.Add(FileUseInPoint);
            MainWindowHotkeyList.Add(FileUseOutPoint);
            MainWindowHotkeyList.Add(FileFrameCatch);
        }

        /// <summary>
        /// Applies the saved shortcuts on top of the defaults. Each of the 25 try blocks below
        /// parses one stored string on its own, so a bad entry affects only its own command and the
        /// rest still load.
        /// </summary>
        public static void LoadHotKeys()
        {
            // Starting from the defaults means every command already has a gesture if the method
            // returns early, and the catch blocks only restate what is already there.
            ResetToDefault();

            List<string> commandlist = Settings.Default.CommandsList;
            var converter = new KeyGestureConverter();

            // With no saved list, the defaults set just above are written out as the new saved
            // list and nothing is parsed.
            if (commandlist == null)
            {
                SaveHotKeys();
                return;
            }

            // For example, a stored list of 24 strings against 25 commands is discarded whole, not
            // applied in part, and replaced by the 25 defaults. This also keeps the fixed indexes
            // below from reading past the end of the list.
            if (commandlist.Count != MainWindowHotkeyList.Count)
            {
                SaveHotKeys();
                return;
            }

            // This variable is shared by all the blocks below, and each block assigns it before
            // reading it.
            KeyGesture gesture;
            try
            {
                // KeyGestureConverter parses text of the form "Ctrl+Shift+S" into Key.S with the
                // Control and Shift modifiers. The cast relies on the converter producing a
                // KeyGesture.
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[0]);
                // Clearing happens only after a parse that did not throw, so a string that fails
                // never leaves the command empty on the way to the catch.
                SyncStopStartCommand.InputGestures.Clear();
                // A null result leaves the command cleared with no shortcut at all. That state is
                // kept, not replaced by the default.
                if (gesture != null)
                {
                    SyncStopStartCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                // Any exception from parsing, such as text the converter cannot read, lands here
                // and reapplies the same default that ResetToDefault set, so the command ends with
                // exactly one gesture.
                SyncStopStartCommand.InputGestures.Clear();
                SyncStopStartCommand.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift));
            }

            try
            {
                // Same pattern as index 0. Each index here must equal the command's position in
                // SetGestures, which for NewTabCommand is 1.
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[1]);
                NewTabCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    NewTabCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                NewTabCommand.InputGestures.Clear();
                NewTabCommand.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[2]);
                CloseTabCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    CloseTabCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                CloseTabCommand.InputGestures.Clear();
                CloseTabCommand.InputGestures.Add(new KeyGesture(Key.X, ModifierKeys.Control));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[3]);
                AboutCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    AboutCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                AboutCommand.InputGestures.Clear();
                // F1 is the only default without a modifier, because KeyGesture accepts a function
                // key on its own.
                AboutCommand.InputGestures.Add(new KeyGesture(Key.F1));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[4]);
                MultiviewCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    MultiviewCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                MultiviewCommand.InputGestures.Clear();
                MultiviewCommand.InputGestures.Add(new KeyGesture(Key.V, ModifierKeys.Control));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[5]);
                SettingsCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    SettingsCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                SettingsCommand.InputGestures.Clear();
                SettingsCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[6]);
                FileCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    FileCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                FileCommand.InputGestures.Clear();
                FileCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[7]);
                LiveCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    LiveCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                LiveCommand.InputGestures.Clear();
                LiveCommand.InputGestures.Add(new KeyGesture(Key.L, ModifierKeys.Control));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[8]);
                UrlCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    UrlCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                UrlCommand.InputGestures.Clear();
                UrlCommand.InputGestures.Add(new KeyGesture(Key.U, ModifierKeys.Control));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[9]);
                PlaylistCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    PlaylistCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                PlaylistCommand.InputGestures.Clear();
                PlaylistCommand.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Control));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[10]);
                ImagesCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    ImagesCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                ImagesCommand.InputGestures.Clear();
                ImagesCommand.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Control));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[11]);
                SavePlaylistCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    SavePlaylistCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                SavePlaylistCommand.InputGestures.Clear();
                SavePlaylistCommand.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            }

            try
            {
                // Index 12. If parsing fails the fallback is Ctrl+O, the same as in
                // ResetToDefault, so the loaded result for this command equals a reset.
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[12]);
                LoadPlaylistCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    LoadPlaylistCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                LoadPlaylistCommand.InputGestures.Clear();
                LoadPlaylistCommand.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control));
            }

            try
            {
                // Indexes 13 to 16 are the four tab-switching commands. Their defaults use Alt
                // with P, C, M and T, where most earlier commands use Ctrl.
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[13]);
                GoToPlaybackTab.InputGestures.Clear();
                if (gesture != null)
                {
                    GoToPlaybackTab.InputGestures.Add(gesture);
                }
            }
            catch
            {
                GoToPlaybackTab.InputGestures.Clear();
                GoToPlaybackTab.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Alt));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[14]);
                GotoCaptureTab.InputGestures.Clear();
                if (gesture != null)
                {
                    GotoCaptureTab.InputGestures.Add(gesture);
                }
            }
            catch
            {
                GotoCaptureTab.InputGestures.Clear();
                GotoCaptureTab.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Alt));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[15]);
                GoToMisCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    GoToMisCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                GoToMisCommand.InputGestures.Clear();
                GoToMisCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Alt));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[16]);
                GoToTitleDisplayCommand.InputGestures.Clear();
                if (gesture != null)
                {
                    GoToTitleDisplayCommand.InputGestures.Add(gesture);
                }
            }
            catch
            {
                GoToTitleDisplayCommand.InputGestures.Clear();
                GoToTitleDisplayCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Alt));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[17]);
                FilePlayPause.InputGestures.Clear();
                if (gesture != null)
                {
                    FilePlayPause.InputGestures.Add(gesture);
                }
            }
            catch
            {
                FilePlayPause.InputGestures.Clear();
                // Index 17 starts the File commands. Their fallback values, like all the others in
                // this method, must be kept equal to those in ResetToDefault.
                FilePlayPause.InputGestures.Add(new KeyGesture(Key.Space, ModifierKeys.Control));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[18]);
                FileFrameForward.InputGestures.Clear();
                if (gesture != null)
                {
                    FileFrameForward.InputGestures.Add(gesture);
                }
            }
            catch
            {
                FileFrameForward.InputGestures.Clear();
                FileFrameForward.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Control));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[19]);
                FileFrameBack.InputGestures.Clear();
                if (gesture != null)
                {
                    FileFrameBack.InputGestures.Add(gesture);
                }
            }
            catch
            {
                FileFrameBack.InputGestures.Clear();
                FileFrameBack.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Control));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[20]);
                FileGoToInPoint.InputGestures.Clear();
                if (gesture != null)
                {
                    FileGoToInPoint.InputGestures.Add(gesture);
                }
            }
            catch
            {
                FileGoToInPoint.InputGestures.Clear();
                FileGoToInPoint.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Control | ModifierKeys.Shift));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[21]);
                FileGoToOutPoint.InputGestures.Clear();
                if (gesture != null)
                {
                    FileGoToOutPoint.InputGestures.Add(gesture);
                }
            }
            catch
            {
                FileGoToOutPoint.InputGestures.Clear();
                FileGoToOutPoint.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control | ModifierKeys.Shift));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[22]);
                FileUseInPoint.InputGestures.Clear();
                if (gesture != null)
                {
                    FileUseInPoint.InputGestures.Add(gesture);
                }
            }
            catch
            {
                FileUseInPoint.InputGestures.Clear();
                FileUseInPoint.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Alt));
            }

            try
            {
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[23]);
                FileUseOutPoint.InputGestures.Clear();
                if (gesture != null)
                {
                    FileUseOutPoint.InputGestures.Add(gesture);
                }
            }
            catch
            {
                FileUseOutPoint.InputGestures.Clear();
                FileUseOutPoint.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Alt));
            }

            try
            {
                // Index 24 is the last one read. It exists only because the count check above made
                // the stored list exactly as long as MainWindowHotkeyList, which SetGestures fills
                // with 25 commands.
                gesture = (KeyGesture) converter.ConvertFrom(commandlist[24]);
                FileFrameCatch.InputGestures.Clear();
                if (gesture != null)
                {
                    FileFrameCatch.InputGestures.Add(gesture);
                }
            }
            catch
            {
                FileFrameCatch.InputGestures.Clear();
                FileFrameCatch.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Shift));
            }
        }

        /// <summary>
        /// Writes one string per command, in MainWindowHotkeyList order, to
        /// Settings.Default.CommandsList and then saves the settings. Only the first gesture of
        /// each command is stored, and any further gestures are dropped.
        /// </summary>
        public static void SaveHotKeys()
        {
            var commandList = new List<string>();
            var converter = new KeyGestureConverter();

            foreach (RoutedCommand command in MainWindowHotkeyList)
            {
                // "a".GetType() is typeof(string), so the converter renders the gesture as text
                // such as "Ctrl+N", the same form LoadHotKeys parses back. This line relies on
                // each command holding at least one KeyGesture at index 0, as ResetToDefault
                // provides.
                string key = (string) converter.ConvertTo((KeyGesture) command.InputGestures[0], "a".GetType());
                commandList.Add(key);
            }

            // Replaces the whole stored list, so its length equals MainWindowHotkeyList.Count at
            // save time. That is the length the count check in LoadHotKeys compares against.
            Settings.Default.CommandsList = commandList;
            // Without this call the new list would exist only in memory for the current run and
            // would not reach the saved settings.
            Settings.Default.Save();
        }

        /// <summary>
        /// Gives every command exactly one default gesture, clearing first so repeated calls never
        /// pile up gestures. It changes only the commands in memory, so the defaults are written to
        /// the settings only when SaveHotKeys runs afterwards.
        /// </summary>
        public static void ResetToDefault()
        {
            // Clear must come before Add. Without it the previous gesture would stay next to the
            // default, and SaveHotKeys would store whichever gesture sits first instead of the
            // default.
            SyncStopStartCommand.InputGestures.Clear();
            SyncStopStartCommand.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift));

            NewTabCommand.InputGestures.Clear();
            NewTabCommand.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));

            CloseTabCommand.InputGestures.Clear();
            CloseTabCommand.InputGestures.Add(new KeyGesture(Key.X, ModifierKeys.Control));

            AboutCommand.InputGestures.Clear();
            AboutCommand.InputGestures.Add(new KeyGesture(Key.F1));

            MultiviewCommand.InputGestures.Clear();
            MultiviewCommand.InputGestures.Add(new KeyGesture(Key.V, ModifierKeys.Control));

            SettingsCommand.InputGestures.Clear();
            SettingsCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));

            FileCommand.InputGestures.Clear();
            FileCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control));

            LiveCommand.InputGestures.Clear();
            LiveCommand.InputGestures.Add(new KeyGesture(Key.L, ModifierKeys.Control));

            UrlCommand.InputGestures.Clear();
            UrlCommand.InputGestures.Add(new KeyGesture(Key.U, ModifierKeys.Control));

            PlaylistCommand.InputGestures.Clear();
            PlaylistCommand.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Control));

            ImagesCommand.InputGestures.Clear();
            ImagesCommand.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Control));

            SavePlaylistCommand.InputGestures.Clear();
            SavePlaylistCommand.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));

            LoadPlaylistCommand.InputGestures.Clear();
            LoadPlaylistCommand.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control));

            GoToPlaybackTab.InputGestures.Clear();
            GoToPlaybackTab.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Alt));

            GotoCaptureTab.InputGestures.Clear();
            GotoCaptureTab.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Alt));

            GoToMisCommand.InputGestures.Clear();
            GoToMisCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Alt));

            GoToTitleDisplayCommand.InputGestures.Clear();
            GoToTitleDisplayCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Alt));

            FilePlayPause.InputGestures.Clear();
            FilePlayPause.InputGestures.Add(new KeyGesture(Key.Space, ModifierKeys.Control));

            FileFrameForward.InputGestures.Clear();
            FileFrameForward.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Control));

            FileFrameBack.InputGestures.Clear();
            FileFrameBack.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Control));

            FileGoToInPoint.InputGestures.Clear();
            FileGoToInPoint.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Control | ModifierKeys.Shift));

            FileGoToOutPoint.InputGestures.Clear();
            FileGoToOutPoint.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control | ModifierKeys.Shift));

            FileUseInPoint.InputGestures.Clear();
            FileUseInPoint.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Alt));

            FileUseOutPoint.InputGestures.Clear();
            FileUseOutPoint.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Alt));

            FileFrameCatch.InputGestures.Clear();
            // Last of the 25 defaults. A command added to the class needs a matching pair of lines
            // here, as well as entries in SetGestures and LoadHotKeys.
            FileFrameCatch.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Shift));
        }
    }
}
