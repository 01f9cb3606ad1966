/*
 * Lets the user view and rebind the keyboard shortcuts of the commands in
 * HotKeyClass.MainWindowHotkeyList. SetSourceHotKeys copies each command into a HotKeyItem that
 * holds its first gesture as display text and as a KeyGesture. Each row's text box captures a key
 * combination when a key is released, converts it to a gesture and stores it in the selected row
 * if no other row already uses it. Edits reach the commands only through ApplyHotKeys, which
 * matches items to commands by position, so both lists must keep the same order. OK applies and
 * saves; closing with unapplied edits asks first.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrinoVio
{
    public partial class HotKeyWindow
    {
        #region Variables

        /// <summary>
        /// Set only when a row accepts a new gesture; OK and Cancel clear it so that closing does
        /// not ask again.
        /// </summary>
        private bool isChanged = false;
        /// <summary>
        /// One item per command, in the same order as MainWindowHotkeyList; the key handlers,
        /// CheckIsNotTheSame and ApplyHotKeys all pair the two by index.
        /// </summary>
        private ObservableCollection<HotKeyItem> hotKeyItems;

        #endregion

        #region Start

        public HotKeyWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds a new collection from the commands' current gestures, so any unapplied edits in
        /// the previous collection are discarded.
        /// </summary>
        public void SetSourceHotKeys()
        {
            hotKeyItems = new ObservableCollection<HotKeyItem>();
            // Only the first input gesture of each command is shown and edited, and it is expected
            // to be a KeyGesture.
            foreach (var item in HotKeyClass.MainWindowHotkeyList.Select((command) => new HotKeyItem
            {
                Name = command.Name,
                Gesture = ((KeyGesture)command.InputGestures[0]).GetDisplayStringForCulture(CultureInfo.InvariantCulture),
                TagGesture = ((KeyGesture)command.InputGestures[0])
            }))
            {
                hotKeyItems.Add(item);
            }
            HotKeysListView.ItemsSource = hotKeyItems;          
        }

        #region Box move events

        /// <summary>
        /// With MouseEnter, a box can take focus only while the pointer is over it or while it
        /// already has focus; box_KeyDown also turns Focusable off after each capture.
        /// </summary>
        private void tbBox_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!((TextBox)sender).IsFocused)
                ((TextBox)sender).Focusable = false;
        }

        private void tbBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ((TextBox)sender).Focusable = true;
        }

        /// <summary>
        /// Selecting the enclosing row makes HotKeysListView.SelectedIndex point at the item being
        /// edited, which the key handlers use as their index into hotKeyItems.
        /// </summary>
        private void tbBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ListViewItem parent = StaticClass.FindVisualParent<ListViewItem>(sender as TextBox);
            if (parent != null)
                parent.IsSelected = true;
            var box = (TextBox)sender;
            // The box stays empty while it waits for a key; LostFocus puts the old gesture text
            // back if nothing was captured.
            box.Text = string.Empty;
            // Removing first keeps exactly one subscription however often the box gains focus; the
            // handler is attached to KeyUp, so capture happens on key release.
            box.KeyUp -= box_KeyDown;
            box.KeyUp += box_KeyDown;
        }

        private void tbBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ListViewItem parent = StaticClass.FindVisualParent<ListViewItem>(sender as TextBox);
            if (parent != null)
            {
                parent.IsSelected = true;
                int selInd = this.HotKeysListView.SelectedIndex;

                if (string.IsNullOrEmpty(((TextBox)sender).Text))
                {
                    // Any exception while restoring the text is ignored, and the box then stays
                    // empty.
                    try
                    {
                        ((TextBox)sender).Text = hotKeyItems[selInd].TagGesture.GetDisplayStringForCulture(CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        #endregion

        #endregion Start

        #region Hotkey events

        /// <summary>
        /// Runs on key release for the focused box and marks the event handled.
        /// </summary>
        private void box_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            // When Alt is held, WPF reports Key.System and puts the real key in SystemKey.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Releasing a modifier on its own does not form a gesture, so the row shows its stored
            // gesture again and capture ends.
            if (key == Key.LeftShift || key == Key.RightShift
                || key == Key.LeftCtrl || key == Key.RightCtrl
                || key == Key.LeftAlt || key == Key.RightAlt
                || key == Key.LWin || key == Key.RWin)
            {

                hotKeyItems[HotKeysListView.SelectedIndex].Gesture = hotKeyItems[HotKeysListView.SelectedIndex].TagGesture.GetDisplayStringForCulture(CultureInfo.InvariantCulture);
                ((TextBox)sender).Focusable = false;
                return;
            }
            var keyConverter = new KeyGestureConverter();
            var keyAsString = new StringBuilder();

            // Modifiers are read at release time and written in the order Ctrl, Shift, Alt;
            // holding Ctrl and Shift and releasing F5 gives "Ctrl+Shift+F5". The Windows key is
            // never added.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                keyAsString.Append("Ctrl+");
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                keyAsString.Append("Shift+");
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                keyAsString.Append("Alt+");
            keyAsString.Append(key);
            KeyGesture keyGesture;
            try
            {
                // KeyGestureConverter throws for strings that are not valid gestures, for example
                // a plain letter with no modifier; that case is handled below as a null gesture.
                keyGesture = (KeyGesture)keyConverter.ConvertFrom(keyAsString.ToString());
            }
            catch (Exception exception)
            {
                keyGesture = null;            
            }
            if (keyGesture != null)
            {

                // Shows its own message when the gesture is already in use.
                bool isNotTheSame = CheckIsNotTheSame(keyGesture, (TextBox)sender);

                if (isNotTheSame)
                {

                    hotKeyItems[HotKeysListView.SelectedIndex].Gesture =
                        keyGesture.GetDisplayStringForCulture(CultureInfo.InvariantCulture);
                    hotKeyItems[HotKeysListView.SelectedIndex].TagGesture = keyGesture;
                    // Only an accepted gesture marks the window as changed.
                    isChanged = true;
                }
                // The Gesture setter raises PropertyChanged even for an equal value, so bindings
                // are refreshed with the new gesture, or with the old one when it was rejected.
                hotKeyItems[HotKeysListView.SelectedIndex].Gesture = hotKeyItems[HotKeysListView.SelectedIndex].TagGesture.GetDisplayStringForCulture(CultureInfo.InvariantCulture);
            }
            else
            {
                ((TextBox)sender).Text = string.Empty;
                // The message shows the combination string as typed.
                CustomMessage.Display(Properties.Resources.HotkeyCant + " " + keyAsString + " " + Properties.Resources.HotkeyAsHotkey,
                    GetWindow(this));
    
                hotKeyItems[HotKeysListView.SelectedIndex].Gesture = hotKeyItems[HotKeysListView.SelectedIndex].TagGesture.GetDisplayStringForCulture(CultureInfo.InvariantCulture);
            }
            ((TextBox)sender).Focusable = false;
        }

        /// <summary>
        /// Compare new hotkey with existing
        /// </summary>
        /// <param name="kgest"> Hotkey gesture</param>
        /// <param name="compareBox">Textbox that lost focus</param>
        private bool CheckIsNotTheSame(KeyGesture kgest, TextBox compareBox)
        {
            // Gestures are compared by their invariant display strings, and the selected row is
            // skipped, so entering a row's own gesture again is not a clash.
            int selInd = this.HotKeysListView.SelectedIndex;
            int inItem = 0;
            foreach (var item in this.HotKeysListView.Items)
            {
                if (((HotKeyItem)item).TagGesture.GetDisplayStringForCulture(CultureInfo.InvariantCulture) == kgest.GetDisplayStringForCulture(CultureInfo.InvariantCulture)
                    && inItem != selInd)
                {
                    // The clashing command's name is taken from MainWindowHotkeyList at the same
                    // index, which relies on the two lists sharing order; only the first clash is
                    // reported.
                    CustomMessage.Display(Properties.Resources.HotkeyShortcut + " " + kgest.GetDisplayStringForCulture(CultureInfo.InvariantCulture) + " " + Properties.Resources.HotkeyUsed + " " + HotKeyClass.MainWindowHotkeyList[inItem].Name);
                    return false;
                }
                inItem++;
            }
            return true;
        }

        #endregion Hotkey events

        private void HotKeyWindow_OnClosed(object sender, EventArgs e)
        {
           
        }

        #region Buttons Ok Clicked

        /// <summary>
        /// Make new hotkeys from items
        /// </summary>
        private void ApplyHotKeys()
        {
            // Item n is written to command n.
            int indexer = 0;
            foreach (var item in hotKeyItems)
            {
                var command = HotKeyClass.MainWindowHotkeyList[indexer];
                // Replaces every gesture of the command with the single edited one.
                command.InputGestures.Clear();
                command.InputGestures.Add(item.TagGesture);
                indexer++;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Edits are dropped because ApplyHotKeys is not called, and clearing the flag stops
            // Closing from asking.
            isChanged = false;
            Close();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Applied before saving so that the saved gestures include the edits.
            ApplyHotKeys();
            HotKeyClass.SaveHotKeys();
            isChanged = false;
            Close();
        }

        private void DefaultHotKeysButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Resets the commands, then rebuilds the rows from them; isChanged is left as it is.
            HotKeyClass.ResetToDefault();
            HotKeysListView.ItemsSource = null;
            SetSourceHotKeys();
        }

        #endregion 

        #region HotKeyWindow

        /// <summary>
        /// Places the window 45 and 60 units right of and below its owner's corner, then clamps it
        /// to the virtual screen. Example: with a width of 1920 and Width 600, a Left of 1500 gives
        /// 2100 ≥ 1920, so Left becomes 1320. Owner must be set.
        /// </summary>
        private void HotKeyWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Left = Owner.Left + 45;
            Top = Owner.Top + 60;
            // Resets to 0 only when the whole window lies left of the virtual screen.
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
        }

        private void HotKeyWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // OK applies and saves, Cancel keeps the window open, and any other result closes
            // without saving.
            if (isChanged)
            {
                MessageBoxResult res = CustomMessage.Display(Properties.Resources.SaveSettings,
                    Properties.Resources.RUSure, GetWindow(this));

                if (res == MessageBoxResult.OK)
                {
                    ApplyHotKeys();
                    HotKeyClass.SaveHotKeys();
                }
                else if (res == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
          
        }

        #endregion

        #region DataContext

        /// <summary>
        /// One bindable row: Name and Gesture raise PropertyChanged on every set, and TagGesture
        /// holds the gesture that gets applied.
        /// </summary>
        public class HotKeyItem : INotifyPropertyChanged
        {
            private string _name;
            private string _gesture;

            /// <summary>
            /// Name of command
            /// </summary>
            public string Name
            {
                get { return _name; }
                set { _name = value; OnPropertyChanged(new PropertyChangedEventArgs("Name")); }
            }

            /// <summary>
            /// Displayed text in textbox
            /// </summary>
            public string Gesture
            {
                get { return _gesture; }
                set { _gesture = value; OnPropertyChanged(new PropertyChangedEventArgs("Gesture")); }
            }

            /// <summary>
            /// Main hotkey-command from HotKeyClass
            /// </summary>
            public KeyGesture TagGesture { get; set; }

            /// <summary>
            /// Invoke PropertyChanged when property has changed
            /// </summary>
            /// <param name="e"></param>
            public void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                // A local copy keeps the null check and the call on the same handler list.
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, e);
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        #endregion
    }
}
