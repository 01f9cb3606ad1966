/*
 * Builds and drives a drop-down that chooses the background of one controlled playlist: none, a
 * fixed preset, a custom color, a media file, a list of files, or a live source.
 * SetControlledObject stores the playlist and calls UpdateCombo, which refills the list and
 * selects the entry matching MainWindow.MainSettings.DefaultBG; that selection fires
 * comboBoxBG_SelectionChanged, which applies it through PlaylistBackgroundSet. For the last four
 * entries the handler first opens a dialog and, if it is cancelled, puts the selection back to
 * previousSelected. buttonConfig_Click reads the current background back from the playlist and
 * reopens the matching editor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace BrinoVio
{
    /// <summary>
    /// Interaction logic for PlaylistBackground.xaml
    /// </summary>
    public partial class PlaylistBackground : UserControl
    {
        /// <summary>
        /// Playlist whose background is edited; it is assigned only in SetControlledObject, and
        /// both the selection handler and the config button dereference it.
        /// </summary>
        MPLATFORMLib.IMPlaylist _mPPlaylist = null;
        /// <summary>
        /// Index of the last entry whose background was actually applied, so a cancelled dialog can
        /// restore the drop-down to it.
        /// </summary>
        int previousSelected = 0;
        public PlaylistBackground()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the previously controlled playlist and rebuilds the list, which also applies the
        /// default background to the new one; pObject must implement IMPlaylist or the cast throws.
        /// </summary>
        public object SetControlledObject(object pObject)
        {
            object oldValue = _mPPlaylist;
            _mPPlaylist = (MPLATFORMLib.IMPlaylist)pObject;
            UpdateCombo();
            return oldValue;
        }

        public void UpdateCombo()
        {
            // Clear and Add can raise SelectionChanged while the list is rebuilt; FakeSelection
            // absorbs those events so no background is set from index -1 or from a half-built
            // list.
            comboBoxBG.SelectionChanged -= comboBoxBG_SelectionChanged;
            comboBoxBG.SelectionChanged += FakeSelection;
            comboBoxBG.Items.Clear();
            // Index 0; its empty Tag clears the background.
            ComboBoxItem comboBoxItem = new ComboBoxItem();
            comboBoxItem.Content = BrinoVio.Properties.Resources.NoneBG;
            comboBoxItem.Tag = "";
            comboBoxBG.Items.Add(comboBoxItem);

            // Indices 1 to 9 are presets whose Tag string is passed unchanged to
            // PlaylistBackgroundSet, while Content is only display text.
            comboBoxItem = new ComboBoxItem();
            comboBoxItem.Content = "colorbars-hd";
            comboBoxItem.Tag = "colorbars-hd";
            comboBoxBG.Items.Add(comboBoxItem);

            comboBoxItem = new ComboBoxItem();
            comboBoxItem.Content = "colorbars-ntsc";
            comboBoxItem.Tag = "colorbars-ntsc";
            comboBoxBG.Items.Add(comboBoxItem);

            comboBoxItem = new ComboBoxItem();
            comboBoxItem.Content = "colorbars-pal";
            comboBoxItem.Tag = "colorbars-pal";
            comboBoxBG.Items.Add(comboBoxItem);

            comboBoxItem = new ComboBoxItem();
            comboBoxItem.Content = "colorbars-75";
            comboBoxItem.Tag = "colorbars-75";
            comboBoxBG.Items.Add(comboBoxItem);

            comboBoxItem = new ComboBoxItem();
            comboBoxItem.Content = "colorbars-100";
            comboBoxItem.Tag = "colorbars-100";
            comboBoxBG.Items.Add(comboBoxItem);
            
            comboBoxItem = new ComboBoxItem();
            comboBoxItem.Content = BrinoVio.Properties.Resources.ColorBlue;
            comboBoxItem.Tag = "blue";
            comboBoxBG.Items.Add(comboBoxItem);

            comboBoxItem = new ComboBoxItem();
            comboBoxItem.Content = BrinoVio.Properties.Resources.ColorBlack;
            comboBoxItem.Tag = "black";
            comboBoxBG.Items.Add(comboBoxItem);

            comboBoxItem = new ComboBoxItem();
            comboBoxItem.Content = BrinoVio.Properties.Resources.ColorWhite;
            comboBoxItem.Tag = "white";
            comboBoxBG.Items.Add(comboBoxItem);

            comboBoxItem = new ComboBoxItem();
            comboBoxItem.Content = BrinoVio.Properties.Resources.ColorTransparent;
            comboBoxItem.Tag = "transparent";
            comboBoxBG.Items.Add(comboBoxItem);

            // The last four entries are plain strings with no Tag, so both handlers find them by
            // offset from Count: custom color Count-4, media file Count-3, playlist Count-2, live
            // Count-1 (indices 10 to 13 with 14 items). Adding entries after these would shift
            // those offsets.
            comboBoxBG.Items.Add(BrinoVio.Properties.Resources.ColorCustom);

            comboBoxBG.Items.Add(BrinoVio.Properties.Resources.MediaFile);

            comboBoxBG.Items.Add(BrinoVio.Properties.Resources.Playlist);
            
            comboBoxBG.Items.Add(BrinoVio.Properties.Resources.Live);
            
            // The real handler is reattached before the default is selected, so selecting it also
            // applies it to the playlist.
            comboBoxBG.SelectionChanged -= FakeSelection;
            comboBoxBG.SelectionChanged += comboBoxBG_SelectionChanged;
            string bgString = MainWindow.MainSettings.DefaultBG;
            this.Focus();
            // itemNum is incremented before the test, so a match at index i leaves itemNum at i+1;
            // with no match the loop ends with itemNum equal to Count (14).
            int itemNum = 0;
            foreach (object entry in comboBoxBG.Items)
            {
                itemNum++;
                ComboBoxItem item = entry as ComboBoxItem;
                if (item != null && (string)item.Tag == bgString)
                {
                    break;
                }
            }
            // Example: DefaultBG "blue" matches index 6, itemNum is 7 and 7 < 14, so index 6 is
            // selected and the handler calls PlaylistBackgroundSet with "blue".
            if (itemNum < comboBoxBG.Items.Count)
            {
                comboBoxBG.SelectedIndex = itemNum - 1;
            }
            else
            {
                if (bgString == "")
                {
                    comboBoxBG.SelectedIndex = 0;
                }
                else 
                {
                    // Any other non-empty string is treated as a custom color description: the
                    // handler is detached so selecting Count-4 does not open the color dialog,
                    // then the string is applied directly. A failed set is ignored, and the
                    // drop-down still shows the custom color entry.
                    comboBoxBG.SelectionChanged -= comboBoxBG_SelectionChanged;
                    comboBoxBG.SelectedIndex = comboBoxBG.Items.Count - 4;
                    comboBoxBG.SelectionChanged += comboBoxBG_SelectionChanged;
                    MPLATFORMLib.MItem outVar;
                    try
                    {
                        _mPPlaylist.PlaylistBackgroundSet(null, MainWindow.MainSettings.DefaultBG, "", out outVar);   
                    }
                    catch (Exception)
                    {
                    }

                }
            }
            previousSelected = comboBoxBG.SelectedIndex;
        }
        void FakeSelection(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            
        }
        private void buttonConfig_Click(object sender, RoutedEventArgs e)
        {
            string strVal;
            MPLATFORMLib.eMItemType mType;
            MPLATFORMLib.MItem mItem;
            // Reads the current background string and item from the playlist; the string prefills
            // the color dialog below.
            _mPPlaylist.PlaylistBackgroundGet(out strVal, out mItem);
            // Custom color: edits the existing description; an empty result, as after a cancel,
            // leaves the background unchanged.
            if (comboBoxBG.SelectedIndex == comboBoxBG.Items.Count - 4)
            {
                DT_ColorDialog ColorDialog = new DT_ColorDialog();
                ColorDialog.colorDesctiption = strVal;
                ColorDialog.Owner = Window.GetWindow(this);
                ColorDialog.ShowDialog();
                if (string.IsNullOrEmpty(ColorDialog.colorDesctiption))
                {
                    return;
                }
                MPLATFORMLib.MItem outVar;
                _mPPlaylist.PlaylistBackgroundSet(null, ColorDialog.colorDesctiption, "", out outVar);
            }
            else
            {
                // For other entries, the type of the stored item picks the editor; any type other
                // than file, live or playlist opens nothing. Exceptions from the live and playlist
                // forms are swallowed.
                mItem.ItemTypeGet(out mType);
                if (mType == MPLATFORMLib.eMItemType.eMPIT_File)
                {
                    FormFileName frm = new FormFileName();
                    frm.Owner = Window.GetWindow(this);
                    frm.SetControlledObject((MPLATFORMLib.MFile)mItem);
                    frm.ShowDialog();
                }
                else if (mType == MPLATFORMLib.eMItemType.eMPIT_Live)
                {
                    try
                    {
                        FormLive frm = new FormLive();
                        frm.m_pDevice = mItem;
                        frm.Owner = Window.GetWindow(this);
                        frm.ShowDialog();
                    }
                    catch
                    {
                    }
                }
                else if (mType == MPLATFORMLib.eMItemType.eMPIT_Playlist)
                {
                    try
                    {
                        FormPlaylist frm = new FormPlaylist();
                        frm.MpPlaylist = (MPLATFORMLib.IMPlaylist)mItem;
                        frm.Owner = Window.GetWindow(this);
                        frm.ShowDialog();

                    }
                    catch
                    {
                    }
                }

            }
        }

        /// <summary>
        /// Applies the chosen entry by its index; the button is disabled for none and the presets,
        /// which have nothing to configure, and enabled once one of the last four is applied.
        /// </summary>
        private void comboBoxBG_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            MPLATFORMLib.MItem outVar;
            if (comboBoxBG.SelectedIndex == 0)
            {
                _mPPlaylist.PlaylistBackgroundSet(null, "", "", out outVar);
                previousSelected = comboBoxBG.SelectedIndex;
                buttonConfig.IsEnabled = false;
            }
            else if (comboBoxBG.SelectedIndex < comboBoxBG.Items.Count - 4)
            {
                _mPPlaylist.PlaylistBackgroundSet(null, ((ComboBoxItem)comboBoxBG.SelectedItem).Tag.ToString(), "", out outVar);
                previousSelected = comboBoxBG.SelectedIndex;
                buttonConfig.IsEnabled = false;
            }
            else
            {
                // Each of the last four branches opens a dialog first; on cancel it restores
                // previousSelected with the handler detached, so the revert neither reenters this
                // method nor changes the background.
                if (comboBoxBG.SelectedIndex == comboBoxBG.Items.Count - 4)
                {
                    DT_ColorDialog ColorDialog = new DT_ColorDialog();
                    ColorDialog.Owner = Window.GetWindow(this);
                    ColorDialog.ShowDialog();
                    if (string.IsNullOrEmpty(ColorDialog.colorDesctiption))
                    {
                        comboBoxBG.SelectionChanged -= comboBoxBG_SelectionChanged;
                        comboBoxBG.SelectedIndex = previousSelected;
                        comboBoxBG.SelectionChanged += comboBoxBG_SelectionChanged;
                        return;
                    }
                    _mPPlaylist.PlaylistBackgroundSet(null, ColorDialog.colorDesctiption, "", out outVar);
                    previousSelected = comboBoxBG.SelectedIndex;
                    buttonConfig.IsEnabled = true;
                }
                else if (comboBoxBG.SelectedIndex == comboBoxBG.Items.Count - 3)
                {
                    // Single media file: the chosen path itself is the background string.
                    OpenFileDialog dlg = new OpenFileDialog();
                    bool? result = dlg.ShowDialog();
                    if (result == true)
                    {
                        _mPPlaylist.PlaylistBackgroundSet(null, dlg.FileName, "", out outVar);

                        previousSelected = comboBoxBG.SelectedIndex;
                        buttonConfig.IsEnabled = true;
                    }
                    else
                    {
                        comboBoxBG.SelectionChanged -= comboBoxBG_SelectionChanged;
                        comboBoxBG.SelectedIndex = previousSelected;
                        comboBoxBG.SelectionChanged += comboBoxBG_SelectionChanged;
                    }
                }
                else if (comboBoxBG.SelectedIndex == comboBoxBG.Items.Count - 2)
                {
                    // Several files become one background playlist: the first file creates it with
                    // type "playlist", and the returned item is cast to IMPlaylist and the rest
                    // are added to it. Example: three files give one set call and two PlaylistAdd
                    // calls.
                    OpenFileDialog dlg = new OpenFileDialog();
                    dlg.Multiselect = true;
                    bool? result = dlg.ShowDialog();
                    if (result == true && dlg.FileNames.Length > 0)
                    {
                        MPLATFORMLib.MItem bgPlaylist;
                        _mPPlaylist.PlaylistBackgroundSet(null, dlg.FileNames[0], "playlist", out bgPlaylist);
                        for (int i = 1; i < dlg.FileNames.Length; i++)
                        {
                            // Reset to -1 before every call because PlaylistAdd receives it by
                            // ref.
                            int pnInsertAfter = -1;
                            MPLATFORMLib.MItem outItem;
                            ((MPLATFORMLib.IMPlaylist)bgPlaylist).PlaylistAdd(null, dlg.FileNames[i], "", ref pnInsertAfter, out outItem);
                        }


                        buttonConfig.IsEnabled = true;
                        previousSelected = comboBoxBG.SelectedIndex;
                    }
                    else
                    {
                        comboBoxBG.SelectionChanged -= comboBoxBG_SelectionChanged;
                        comboBoxBG.SelectedIndex = previousSelected;
                        comboBoxBG.SelectionChanged += comboBoxBG_SelectionChanged;
                    }
                }
                else if (comboBoxBG.SelectedIndex == comboBoxBG.Items.Count - 1)
                {
                    // If the live object cannot be created, a message is shown and the whole
                    // process exits with code 0.
                    MPLATFORMLib.MLiveClass liveObject;
                    try
                    {
                        liveObject = new MPLATFORMLib.MLiveClass();
                    }
                    catch (Exception)
                    {
                        CustomMessage.Display(BrinoVio.Properties.Resources.CantLive + Environment.NewLine + BrinoVio.Properties.Resources.MakeSureRegistered, Window.GetWindow(this));
                        Environment.Exit(0); 
                        return;
                    }
                    if (liveObject != null)
                    {
                        // These properties are set before FormLive opens so the source it
                        // configures already has them.
                        liveObject.PropsSet("object::input.buffers", "3");
                        liveObject.PropsSet("object::no_signal.picture", MainWindow.MainSettings.NoSignalImage);
                        FormLive frm = new FormLive();
                        frm.SourceLive = liveObject;
                        frm.Owner = Window.GetWindow(this);
                        frm.ShowDialog();
                        MPLATFORMLib.eMState eMState;
                        // After the form closes, the source must be running; otherwise the choice
                        // counts as cancelled, the selection is reverted and the background stays
                        // as it was.
                        liveObject.ObjectStateGet(out eMState);
                        if (eMState != MPLATFORMLib.eMState.eMS_Running)
                        {
                            comboBoxBG.SelectionChanged -= comboBoxBG_SelectionChanged;
                            comboBoxBG.SelectedIndex = previousSelected;
                            comboBoxBG.SelectionChanged += comboBoxBG_SelectionChanged;
                            return;
                        }
                        
                        
                        previousSelected = comboBoxBG.SelectedIndex;
                        // The live object itself is passed as the source, under the name
                        // "my_live_bg" with type "live".
                        _mPPlaylist.PlaylistBackgroundSet(liveObject, "my_live_bg", "live", out outVar);
                        buttonConfig.IsEnabled = true;
                        
                    }
                }

            }

        }
    }
}
