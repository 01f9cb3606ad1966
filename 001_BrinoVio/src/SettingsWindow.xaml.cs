/*
 * Shows a settings dialog that loads values from the shared MainWindow.MainSettings object into
 * its controls and writes them back only when OK is pressed. The constructor fills the language,
 * background and output lists and selects the stored choice in each. The Loaded handler positions
 * the window and sets the check boxes, the no-signal image path, the copy/move action and its
 * target folder. Change handlers reveal NoteLabel. OkClick copies every control back as strings,
 * checks that a copy or move action has a folder, then saves and closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using BrinoVio.Properties;

namespace BrinoVio
{
    public partial class SettingsWindow
    {
        /// <summary>
        /// Color string returned by the custom color dialog. When it is non-empty, OkClick stores
        /// it as DefaultBG in place of the combo box selection; each change of background selection
        /// clears it first.
        /// </summary>
        private string customColor = "";

        public SettingsWindow()
        {
            InitializeComponent();
            FillGuiLanguages();
            FillBG();
            FillOutputDevices();
        }

        private void FillOutputDevices()
        {
            // The combo box is bound directly to the shared renderer list, so its items are the
            // list's own entries.
            DefaultOutputBox.ItemsSource = MainWindow.OutpuRenderersList;
            try
            {
                // IndexOf gives -1 for a renderer that is not in the list, and Math.Max turns that
                // into 0, so an unknown stored renderer selects the first entry.
                DefaultOutputBox.SelectedIndex = Math.Max(0, MainWindow.OutpuRenderersList.IndexOf(MainWindow.MainSettings.DefaultRenderer));
            }
            catch (Exception e)
            {
                // Any exception while looking up or selecting falls back to the first entry.
                DefaultOutputBox.SelectedIndex = 0;
            }
        }

        private void FillBG()
        {
            // The handler is detached while the list is rebuilt and preselected, so the initial
            // selection neither reveals NoteLabel nor opens the color dialog for the custom entry.
            DefaultPlaylistBox.SelectionChanged -= DefaultBG_OnSelectionChanged;
            DefaultPlaylistBox.Items.Clear();
            var item = new ComboBoxItem
            {
                Content = Properties.Resources.NoneBG,
                Tag = "" };
            DefaultPlaylistBox.Items.Add(item);

            item = new ComboBoxItem
            {
                Content = "colorbars-hd",
                Tag = "colorbars-hd"
            };
            DefaultPlaylistBox.Items.Add(item);
            item = new ComboBoxItem
            {
                Content = "colorbars-ntsc",
                Tag = "colorbars-ntsc"
            };
            DefaultPlaylistBox.Items.Add(item);
            item = new ComboBoxItem
            {
                Content = "colorbars-pal",
                Tag = "colorbars-pal"
            };
            DefaultPlaylistBox.Items.Add(item);
            item = new ComboBoxItem
            {
                Content = "colorbars-75",
                Tag = "colorbars-75"
            };
            DefaultPlaylistBox.Items.Add(item);
            item = new ComboBoxItem
            {
                Content = "colorbars-100",
                Tag = "colorbars-100"
            };
            DefaultPlaylistBox.Items.Add(item);

            item = new ComboBoxItem
            {
                Content = Properties.Resources.ColorBlue,
                Tag = "blue"
            };
            DefaultPlaylistBox.Items.Add(item);
            item = new ComboBoxItem
            {
                Content = Properties.Resources.ColorBlack,
                Tag = "black"
            };
            DefaultPlaylistBox.Items.Add(item);
            item = new ComboBoxItem
            {
                Content = Properties.Resources.ColorWhite,
                Tag = "white"
            };
            DefaultPlaylistBox.Items.Add(item);
            item = new ComboBoxItem
            {
                Content = Properties.Resources.ColorTransparent,
                Tag = "transparent"
            };
            DefaultPlaylistBox.Items.Add(item);
            // The custom entry is added as a plain string with no ComboBoxItem or Tag.
            // DefaultBG_OnSelectionChanged finds it by its last position, and OkClick tells it
            // apart by its type.
            DefaultPlaylistBox.Items.Add(Properties.Resources.ColorCustom);
            // i counts items up to and including the match, so it ends one past the matching
            // index. For DefaultBG "blue", the match is index 6, i is 7 and index 6 is selected.
            // With no match, i ends equal to Items.Count (11) and the else branch runs.
            var i = 0;
            foreach (var entry in DefaultPlaylistBox.Items)
            {
                i++;
                // The custom string entry is not a ComboBoxItem, so the cast gives null and the
                // entry is skipped.
                var bgItem = entry as ComboBoxItem;
                if (bgItem != null && bgItem.Tag.ToString() == MainWindow.MainSettings.DefaultBG)
                {
                    break;
                }
            }
            if (i < DefaultPlaylistBox.Items.Count)
            {
                DefaultPlaylistBox.SelectedIndex = i-1;
            }
            else
            {
                if (MainWindow.MainSettings.DefaultBG == "")
                {
                    DefaultPlaylistBox.SelectedIndex = 2;
                }
                else
                {
                    // A stored value that matches no preset tag is treated as a custom color, so
                    // the last (custom) entry is selected.
                    DefaultPlaylistBox.SelectedIndex = DefaultPlaylistBox.Items.Count - 1;
                }
            }
            DefaultPlaylistBox.SelectionChanged += DefaultBG_OnSelectionChanged;
        }

        private void FillGuiLanguages()
        {
            // The handler is detached so that adding items and preselecting the stored language
            // does not reveal NoteLabel.
            GuiLanguage.SelectionChanged -= GuiLanguage_OnSelectionChanged;
            var item = new ComboBoxItem
            {
                Tag = "en-US",
                Content = "English"
            };
            GuiLanguage.Items.Add(item);
            item = new ComboBoxItem
            {
                Tag = "ru-RU",
                Content = "Русский"
            };
            GuiLanguage.Items.Add(item);
            foreach (ComboBoxItem languageItem in GuiLanguage.Items)
            {
                if (MainWindow.MainSettings.Language == languageItem.Tag.ToString())
                {
                    GuiLanguage.SelectedItem = languageItem;
                    break;
                }
            }
            // With no match, for example an unknown stored language tag, English at index 0 is
            // selected. This keeps SelectedItem non-null for the cast in OkClick.
            if (GuiLanguage.SelectedItem == null)
            {
                GuiLanguage.SelectedIndex = 0;
            }
            GuiLanguage.SelectionChanged += GuiLanguage_OnSelectionChanged;
        }

        private void SetNoSignalImage(object sender, RoutedEventArgs e)
        {
            // Only the chosen path is copied into the text box. The file itself is not read here.
            var openFileDialog = new OpenFileDialog { Filter = "Image Files|*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff" };
            if (openFileDialog.ShowDialog() == true)
            {
                NoSignalImageTextBox.Text = openFileDialog.FileName;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            MainWindow.MainSettings.NoSignalImage = NoSignalImageTextBox.Text;
            // IsChecked is a nullable bool, so these values are stored as the strings "True" or
            // "False". SettingsWindow_OnLoaded reads them back by comparing with "True".
            MainWindow.MainSettings.Use10bit = Use10BitConversionBox.IsChecked.ToString();
            MainWindow.MainSettings.IsLastTabs = LoadPreviousSession.IsChecked.ToString();
            MainWindow.MainSettings.CloseOnLastTab = CloseOnLastBox.IsChecked.ToString();
            MainWindow.MainSettings.IsRenaming = AutoNaming.IsChecked.ToString();
            MainWindow.MainSettings.IsMuted = MuteNewTabs.IsChecked.ToString();
            MainWindow.MainSettings.IsPausePlaylistOnSwitch = PausePlaylistOnSwitch.IsChecked.ToString();
            MainWindow.MainSettings.IsSyncStop = SyncStopCheckBox.IsChecked.ToString();
            MainWindow.MainSettings.CreateVirtualDevices = CreateVirtualDevices.IsChecked.ToString();
            MainWindow.MainSettings.IsCC = UseCConPreview.IsChecked.ToString();
            MainWindow.MainSettings.ModalMultiView = UseModalMultiviewBox.IsChecked.ToString();
            // A custom color takes precedence. Next comes the Tag of a selected preset item. If
            // the plain custom string is selected but the color dialog returned nothing, the
            // previous DefaultBG is kept.
            MainWindow.MainSettings.DefaultBG = !string.IsNullOrEmpty(customColor)
                ? customColor
                : DefaultPlaylistBox.SelectedItem is ComboBoxItem
                    ? ((ComboBoxItem)DefaultPlaylistBox.SelectedItem).Tag.ToString()
                    : MainWindow.MainSettings.DefaultBG;
            string action;
            if (IsCopy.IsChecked == true)
            {
                action = "Copy";
            }
            else if (IsMove.IsChecked == true)
            {
                action = "Move";
            }
            else
            {
                action = "";
            }
            // A copy or move action needs a target folder. Without one, a message is shown and the
            // method returns before Save and Close, so the window stays open.
            if (!string.IsNullOrEmpty(action)&& string.IsNullOrEmpty(ActionTargetBox.Text))
            {
                CustomMessage.Display(Properties.Resources.SettingsNotSet, Window.GetWindow(this));
                return;
            }
            MainWindow.MainSettings.IsAction = action;
            MainWindow.MainSettings.Language = ((ComboBoxItem)GuiLanguage.SelectedItem).Tag.ToString();
            MainWindow.MainSettings.ActionTarget = ActionTargetBox.Text;
            // DefaultOutputBox relies on FillOutputDevices having selected an entry.
            MainWindow.MainSettings.DefaultRenderer = DefaultOutputBox.SelectedValue.ToString();
            MainWindow.MainSettings.AskAboutOverlay = AskAboutTabsBox.IsChecked.ToString();
            MainWindow.MainSettings.Save();
            Close();
        }

        private void SettingsWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Owner must be set before the window is shown, because it is read here. The window
            // opens 45 px right of and 60 px below its owner.
            Left = (Owner.Left + 45);
            Top = (Owner.Top + 60);
            // These checks keep the window on the virtual screen. For example, with
            // VirtualScreenWidth 1920, Width 600 and an owner at Left 1500, Left becomes 1545.
            // Since 1545 + 600 ≥ 1920, it is moved back to 1320.
            if (Left <= SystemParameters.VirtualScreenLeft - Width)
            {
                Left = 0;
            }
            if (Top <= SystemParameters.VirtualScreenTop - Height)
            {
                Top = 0;
            }
            if ((Left + Width) >= (SystemParameters.VirtualScreenWidth))
            {
                Left = (SystemParameters.VirtualScreenWidth - Width);
            }
            if ((Top + Height) >= (SystemParameters.VirtualScreenHeight))
            {
                Top = (SystemParameters.VirtualScreenHeight - Height);
            }
            AskAboutTabsBox.IsChecked = MainWindow.MainSettings.AskAboutOverlay == "True";
            MuteNewTabs.IsChecked = MainWindow.MainSettings.IsMuted == "True";
            PausePlaylistOnSwitch.IsChecked = MainWindow.MainSettings.IsPausePlaylistOnSwitch == "True";
            AutoNaming.IsChecked = MainWindow.MainSettings.IsRenaming == "True";
            LoadPreviousSession.IsChecked = MainWindow.MainSettings.IsLastTabs == "True";
            SyncStopCheckBox.IsChecked = MainWindow.MainSettings.IsSyncStop == "True";
            Use10BitConversionBox.IsChecked = MainWindow.MainSettings.Use10bit == "True";
            // The TextChanged handler is detached while the stored path is loaded, so loading does
            // not reveal NoteLabel. It is reattached once the text is set.
            NoSignalImageTextBox.TextChanged -= NoSignalImageTextBox_OnTextChanged;
            NoSignalImageTextBox.Text = MainWindow.MainSettings.NoSignalImage;
            CreateVirtualDevices.IsChecked = MainWindow.MainSettings.CreateVirtualDevices == "True";
            CloseOnLastBox.IsChecked = MainWindow.MainSettings.CloseOnLastTab == "True";
            UseCConPreview.IsChecked = MainWindow.MainSettings.IsCC == "True";
            NoSignalImageTextBox.TextChanged += NoSignalImageTextBox_OnTextChanged;
            UseModalMultiviewBox.IsChecked = MainWindow.MainSettings.ModalMultiView == "True";
            // Only "Move" and "Copy" check a box. Any other stored value leaves both unchecked,
            // and OkClick then saves an empty action.
            switch (MainWindow.MainSettings.IsAction)
            {
                case "Move":
                    {
                        IsMove.IsChecked = true;
                        break;
                    }
                case "Copy":
                    {
                        IsCopy.IsChecked = true;
                        break;
                    }
                default:
                {
                    break;
                }
            }
            ActionTargetBox.Text = MainWindow.MainSettings.ActionTarget;

        }

        private void ShowNote(object sender, RoutedEventArgs e)
        {
            NoteLabel.Visibility = Visibility.Visible;
        }

        private void NoSignalImageTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            NoteLabel.Visibility = Visibility.Visible;
        }

        private void IsCopy_OnChecked(object sender, RoutedEventArgs e)
        {
            // Copy and Move are kept mutually exclusive by unchecking the other box, so at most
            // one action is active.
            if (IsMove.IsChecked == true)
            {
                IsMove.IsChecked = false;
            }
            EnableFolderBrowwsing();
        }

        private void EnableFolderBrowwsing()
        {
            // The folder button is enabled unless both boxes are explicitly false. An
            // indeterminate (null) state therefore also enables it.
            FolderBrowserButton.IsEnabled = !(IsCopy.IsChecked == false && IsMove.IsChecked == false);
        }

        private void IsMove_OnChecked(object sender, RoutedEventArgs e)
        {
            if (IsCopy.IsChecked == true)
            {
                IsCopy.IsChecked = false;
            }
            EnableFolderBrowwsing();
        }

        private void GuiLanguage_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NoteLabel.Visibility = Visibility.Visible;
        }

        private void DefaultBG_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The custom color is cleared first, so picking a preset after a custom color discards
            // the custom one.
            customColor = "";
            NoteLabel.Visibility = Visibility.Visible;
            // The last index is the plain custom string added in FillBG.
            if (DefaultPlaylistBox.SelectedIndex == DefaultPlaylistBox.Items.Count - 1)
            {
                // The dialog is seeded with the currently saved DefaultBG rather than with an
                // unsaved custom choice.
                var colorDialog = new DT_ColorDialog { colorDesctiption = MainWindow.MainSettings.DefaultBG, Owner = Window.GetWindow(this) };
                colorDialog.ShowDialog();
                // If the dialog returns an empty description, customColor stays empty. OkClick
                // then keeps the previous DefaultBG, because the selected custom entry is not a
                // ComboBoxItem.
                if (string.IsNullOrEmpty(colorDialog.colorDesctiption)) return;
                customColor = colorDialog.colorDesctiption;
            }
        }

        private void FolderBrowserButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The WPF app uses the Windows Forms folder dialog, so its result is compared with the
            // Windows Forms DialogResult.OK.
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog {ShowNewFolderButton = true};
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ActionTargetBox.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void UncheckAction(object sender, RoutedEventArgs e)
        {
            // When an action box is unchecked, the folder button state is recomputed. Once neither
            // box is checked, the button is disabled.
            EnableFolderBrowwsing();
        }

        private void DefaultOutputBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }
    }
}
