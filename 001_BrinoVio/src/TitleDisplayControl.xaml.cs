/*
 * Keeps per-item overlay settings for a character generator as string properties on each playlist
 * item's TagItem, and drives the MLCHARGENLib generator itself. SetControlledObject must supply
 * the generator, list and ListView before the handlers can work. Checking the feature box loads
 * the chosen theme XML and calls UpdateList. On a worker thread, UpdateList fills title, comment
 * and next-title blocks on every item, then marshals UpdateProperties back to the UI thread to
 * show the selected item's values. The value-changed handlers write one control back to the
 * selected item, while ApplyToAll writes all controls to every item. In the text boxes the
 * foreground brush marks state: "SearchTextForeground" means placeholder text is showing, and only
 * text in the "Foreground" brush is stored.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using static BrinoVio.GeneralControl;
using Xceed.Wpf.Toolkit;
using BrinoVio.Properties;

namespace BrinoVio
{
    /// <summary>
    /// Interaction logic for TitleDisplayControl.xaml
    /// </summary>
    public partial class TitleDisplayControl : UserControl
    {
        /// <summary>
        /// True while the feature box is checked; ThemesBox_SelectionChanged reloads the theme only
        /// while this is set.
        /// </summary>
        public bool enabler = false;
        /// <summary>
        /// Null until SetControlledObject runs.
        /// </summary>
        MLCHARGENLib.CoMLCharGenClass MainCharGen;
        System.Windows.Controls.ListView Playlist;
        /// <summary>
        /// Theme XML source; the constructor adds one ThemesBox entry per leading non-null theme,
        /// so box index i maps to Themes[i].
        /// </summary>
        readonly CGCompositions _cgCompositions = new CGCompositions();
        /// <summary>
        /// Indexed with Playlist.SelectedIndex throughout, so the ListView must show this
        /// collection in the same order.
        /// </summary>
        ObservableCollection<PlaylistItem> _mainList;
        MiscellaneousControl miscellaneous;

        public TitleDisplayControl()
        {
            InitializeComponent();
            // The loop stops at the first null slot. For example, a Themes array of length 4 with
            // [2] null lists only "Theme 1" and "Theme 2".
            for (int i = 0; i < _cgCompositions.Themes.Length && _cgCompositions.Themes[i] != null; i++)
            {
                ThemesBox.Items.Add("Theme " + (i + 1));
            }
            
        }

        /// <summary>
        /// Stores the references the handlers rely on; several handlers read them without null
        /// checks, so this must be called before the user can interact.
        /// </summary>
        public void SetControlledObject(MLCHARGENLib.CoMLCharGenClass CG, ObservableCollection<PlaylistItem> mainList, System.Windows.Controls.ListView playlistGrid, MiscellaneousControl micsControl)
        {
            MainCharGen = CG;
            Playlist = playlistGrid;

            _mainList = mainList;
            miscellaneous = micsControl;
        }

        private void EnableTitleDisplayFeature_Click(object sender, RoutedEventArgs e)
        {
            int numberOfItems = 0;
            string cgId = null;

            // Unchecking clears every item from the generator instead of loading a theme.
            if (this.EnableTitleDisplayFeature.IsChecked == false)
            {
                enabler = false;


                // The count is read once and index 0 is removed each pass, so the list empties
                // from the front. With 3 items, whatever sits at index 0 is removed three times.
                MainCharGen.GetItemsCount(ref numberOfItems);
                for (int i = 0; i < numberOfItems; i++)
                {
                    MainCharGen.GetItem(0, ref cgId);
                    MainCharGen.RemoveItem(cgId, 0);
                }
                return;
            }

            enabler = true;

            // Because enabler is already true, this assignment raises ThemesBox_SelectionChanged,
            // which loads theme 0 once before the explicit load below.
            if (ThemesBox.SelectedIndex < 0)
            {
                ThemesBox.SelectedIndex = 0;
            }

            MainCharGen.LoadFromXML(_cgCompositions.Themes[ThemesBox.SelectedIndex], -1);

            // UpdateList works on another thread and ends by calling UpdateProperties itself, so
            // the controls are refreshed now and again when it finishes.
            UpdateList();

            try
            {
                UpdateProperties();
            }
            catch(Exception ex){}
            
        }

        /// <summary>
        /// Marking the event handled stops it from bubbling to parent elements.
        /// </summary>
        private void ThemesBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (MainCharGen != null && enabler)
            {
                MainCharGen.LoadFromXML(_cgCompositions.Themes[ThemesBox.SelectedIndex], -1);
            }
        }
        /// <summary>
        /// Copies the selected item's stored settings into the controls and does nothing when no
        /// row is selected (index -1). Missing or non-integer values show as 0. Setting each
        /// up-down's Value raises its ValueChanged handler, which writes back to the same item. For
        /// example, loading a show time of 0 stores cg::title::cg-show "no".
        /// </summary>
        public void UpdateProperties()
        {
            if(Playlist.SelectedIndex < 0)
            {
                return;
            }

            string _value;
            int _number;

            //Logo
            _mainList[Playlist.SelectedIndex].TagItem.PropsGet("cg::logo::cg-show", out _value);
            // Only the exact string "yes" checks the box; a missing value leaves it unchecked.
            ShowLogoBox.IsChecked = (_value == "yes");
            //!Logo

            //Title
            _mainList[Playlist.SelectedIndex].TagItem.PropsGet("cg::title::cg-time-in", out _value);
            InTime.Value = int.TryParse(_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _number) ? _number : 00;

            _mainList[Playlist.SelectedIndex].TagItem.PropsGet("cg::title::cg-time-show", out _value);
            ShowInTime.Value = int.TryParse(_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _number) ? _number : 00;

            _mainList[Playlist.SelectedIndex].TagItem.PropsGet("cg::titlenex::cg-time-show", out _value);
            ShowOutTime.Value = int.TryParse(_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _number) ? _number : 00;

            
            _mainList[Playlist.SelectedIndex].TagItem.PropsGet("cg::titlenex::cg-time-in", out _value);
            // OutTime_ValueChanged stores this value negated, so "-5" is read back as 5.
            OutTime.Value = int.TryParse(_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _number) ? Math.Abs(_number) : 00;

            _mainList[Playlist.SelectedIndex].TagItem.PropsGet("title", out _value);
            // Null means no title was stored. The placeholder text and brush are shown instead,
            // and that brush is the marker the set and focus handlers test.
            if (_value  != null)
            {
                TitleTextBox.Text = _value;
                TitleTextBox.Foreground = (Brush)FindResource("Foreground");
            }
            else
            {
                TitleTextBox.Text = Properties.Resources.TDTitleBoxContent;
                TitleTextBox.Foreground = (Brush)FindResource("SearchTextForeground");
            }

            _mainList[Playlist.SelectedIndex].TagItem.PropsGet("comment", out _value);
            if(_value != null)
            {
                CommentTextBox.Text = _value;
                CommentTextBox.Foreground = (Brush)FindResource("Foreground");
            }
            else
            {
                CommentTextBox.Text = Properties.Resources.TDCommentBoxContent;
                CommentTextBox.Foreground = (Brush)FindResource("SearchTextForeground");
            }
           //!Title
        }

        /// <summary>
        /// Writes the checkbox as "yes"/"no" to the selected item; with no selection the indexer
        /// throws and the exception is swallowed.
        /// </summary>
        private void ShowLogoBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (_mainList != null)
                {
                    _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::logo::cg-show", ShowLogoBox.IsChecked == true ? "yes" : "no");
                }
            }
            catch(Exception ex){}
        }

        /// <summary>
        /// ValueChanged can fire before SetControlledObject has run, so writes wait until _mainList
        /// exists.
        /// </summary>
        private void InTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (_mainList != null)
                {
                    _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::title::cg-time-in", this.InTime.Value.ToString());
                }
            }
            catch(Exception ex){}
        }

        private void ShowInTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {

                // A show time of 0 hides the title without overwriting the stored time-show. A
                // nonzero value such as 7 enables it and stores "7".
                if (ShowInTime.Value == 0)
                {
                    if (_mainList != null)
                    {
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::title::cg-show", "no");
                    }
                }
                else
                {
                    if (_mainList != null)
                    {
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::title::cg-show", "yes");

                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::title::cg-time-show", this.ShowInTime.Value.ToString());

                    }
                }
            }
            catch(Exception ex){}
        }

        /// <summary>
        /// The exit-title and next-title blocks share one in-time, which is stored negated. For
        /// example, OutTime 3 writes "-3" to both.
        /// </summary>
        private void OutTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {

                if (OutTime.Value == 0)
                {
                    if (_mainList != null)
                    {
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::exittitle::cg-show", "no");
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::titlenex::cg-show", "no");
                    }
                }
                else
                {
                    if (_mainList != null)
                    {
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::exittitle::cg-show", "yes");
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::titlenex::cg-show", "yes");

                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::exittitle::cg-time-in", "-" + OutTime.Value);
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::titlenex::cg-time-in", "-" + OutTime.Value);
                    }
                }
            }
            catch(Exception ex){}
        }

        /// <summary>
        /// Both OutTime and ShowOutTime toggle the same two cg-show keys, so the handler that fired
        /// last decides visibility.
        /// </summary>
        private void ShowOutTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {

                if (ShowOutTime.Value == 0)
                {
                    if (_mainList != null)
                    {
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::exittitle::cg-show", "no");
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::titlenex::cg-show", "no");
                    }
                }
                else
                {
                    if (_mainList != null)
                    {
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::exittitle::cg-show", "yes");
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::titlenex::cg-show", "yes");

                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::exittitle::cg-time-show", this.ShowOutTime.Value.ToString());
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("cg::titlenex::cg-time-show", this.ShowOutTime.Value.ToString());

                    }
                }
            }
            catch(Exception ex){}
        }

        /// <summary>
        /// Applies every control to every item without refreshing the cg:: text blocks. The
        /// out-time step runs before the show-out step, so either value being 0 leaves the exit
        /// blocks hidden. For example, with OutTime 0 and ShowOutTime 4, the first step writes
        /// "no". The guard below keeps it "no", and time-show "4" is still stored.
        /// </summary>
        private void ApplyToAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var itr in _mainList)
            {
                //First, apply logo settings
                itr.TagItem.PropsSet("cg::logo::cg-show", ShowLogoBox.IsChecked == true ? "yes" : "no");
                
                //Second, the title settings
                itr.TagItem.PropsSet("cg::title::cg-time-in", this.InTime.Value.ToString());

                if (ShowInTime.Value == 0)
                {
                    itr.TagItem.PropsSet("cg::title::cg-show", "no");
                }
                else
                {
                        itr.TagItem.PropsSet("cg::title::cg-show", "yes");

                        itr.TagItem.PropsSet("cg::title::cg-time-show", this.ShowInTime.Value.ToString());
                }
                //!Title

                //Change the Out-Time settings
                if (OutTime.Value == 0)
                {
                        itr.TagItem.PropsSet("cg::exittitle::cg-show", "no");
                        itr.TagItem.PropsSet("cg::titlenex::cg-show", "no");
                }
                else
                {
                        itr.TagItem.PropsSet("cg::exittitle::cg-show", "yes");
                        itr.TagItem.PropsSet("cg::titlenex::cg-show", "yes");

                        itr.TagItem.PropsSet("cg::exittitle::cg-time-in", "-" + OutTime.Value);
                        itr.TagItem.PropsSet("cg::titlenex::cg-time-in", "-" + OutTime.Value);
                }
                //!Out-Time settings


                //Change the Out-Time settings
                if (ShowOutTime.Value == 0)
                {
                        itr.TagItem.PropsSet("cg::exittitle::cg-show", "no");
                        itr.TagItem.PropsSet("cg::titlenex::cg-show", "no");
                  
                }
                else
                {
                        // This guard stops a nonzero show time from re-enabling blocks that a zero
                        // OutTime has just hidden.
                        if (OutTime.Value != 0)
                        {
                            itr.TagItem.PropsSet("cg::exittitle::cg-show", "yes");
                            itr.TagItem.PropsSet("cg::titlenex::cg-show", "yes");
                        }

                        itr.TagItem.PropsSet("cg::exittitle::cg-time-show", this.ShowOutTime.Value.ToString());
                        itr.TagItem.PropsSet("cg::titlenex::cg-time-show", this.ShowOutTime.Value.ToString());

                }
                //!Out-Time settings
            }
        }

        /// <summary>
        /// Stores title and comment only when the box uses the same "Foreground" resource object
        /// assigned by the focus handlers, so placeholder text is never saved. UpdateList then
        /// rebuilds every item's cg:: blocks from the new values.
        /// </summary>
        private void TitleSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TitleTextBox.Foreground.Equals((Brush)FindResource("Foreground")))
                {
                    if (_mainList != null)
                    {
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("title", TitleTextBox.Text);
                    }
                }

                if (CommentTextBox.Foreground.Equals((Brush)FindResource("Foreground")))
                {
                    if (_mainList != null)
                    {
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("comment", CommentTextBox.Text);
                    }
                }
                UpdateList();
            }
            
            catch(Exception ex){}
        }

        /// <summary>
        /// Same as TitleSet_Click; the order is reversed, but the keys differ, so the result is
        /// identical.
        /// </summary>
        private void CommentSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CommentTextBox.Foreground.Equals((Brush)FindResource("Foreground")))
                {
                    if (_mainList != null)
                    {
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("comment", CommentTextBox.Text);
                    }
                }
                if (TitleTextBox.Foreground.Equals((Brush)FindResource("Foreground")))
                {
                    if (_mainList != null)
                    {
                        _mainList[Playlist.SelectedIndex].TagItem.PropsSet("title", TitleTextBox.Text);
                    }
                }
                 UpdateList();

            }
            catch(Exception ex){}
        }

        /// <summary>
        /// Clears the box only while the placeholder is showing, so text the user typed survives a
        /// refocus.
        /// </summary>
        private void TitleTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!TitleTextBox.Foreground.Equals((Brush)FindResource("SearchTextForeground")))
                return;

            TitleTextBox.Text = "";
            TitleTextBox.Foreground = (Brush)FindResource("Foreground");
        }

        /// <summary>
        /// Whitespace-only text counts as empty and brings back the placeholder and its brush.
        /// </summary>
        private void TitleTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (TitleTextBox.Text.Trim() != String.Empty)
                return;
            TitleTextBox.Text =  Properties.Resources.TDTitleBoxContent;
            TitleTextBox.Foreground = (Brush)FindResource("SearchTextForeground");
        }

        private void CommentTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (CommentTextBox.Text.Trim() != String.Empty)
                return;
            CommentTextBox.Text = Properties.Resources.TDCommentBoxContent;
            CommentTextBox.Foreground = (Brush)FindResource("SearchTextForeground");
        }

        private void CommentTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!CommentTextBox.Foreground.Equals((Brush)FindResource("SearchTextForeground")))
                return;

            CommentTextBox.Text = "";
            CommentTextBox.Foreground = (Brush)FindResource("Foreground");
        }

        /// <summary>
        /// Sets the logo image path on the generator's "logo" item directly rather than on playlist
        /// items; a cancelled dialog changes nothing.
        /// </summary>
        private void LogoSelection_Click(object sender, RoutedEventArgs e)
        {
             // Configure open file dialog box
             Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
             dlg.Filter = "Image Files (*.jpg, *.jpeg, *.png, *.bmp, *.tiff)|*.jpg; *.jpeg; *.png; *.bmp; *.tiff|All Files|*.*"; // File Type to Open
             dlg.Multiselect = false; // Single file can be selected

             // Show open file dialog box
             Nullable<bool> result = dlg.ShowDialog();

             // Process open file dialog box results 
             if ((result == true) && (result.HasValue))
             {

                 MainCharGen.SetItemProperties("logo", "img::path", dlg.FileName, "", 0);
             }
        }

        #region Additional

        /// <summary>
        /// Each call starts its own thread running UpdateListBody; exceptions end that thread
        /// silently.
        /// </summary>
        public void UpdateList()
        {

            Thread titleThread = new Thread(() =>
            {
                try
                {
                    UpdateListBody();
                }
                catch(Exception ex){}
            });
            titleThread.Start();

        }

        /// <summary>
        /// Update Title items info
        /// </summary>
        void UpdateListBody()
        {
            // For title and comment alike: use the stored value, else fall back to file metadata
            // and copy it into the stored key. If both are missing, a literal fallback is used but
            // not stored.
            for (int i = 0; i < _mainList.Count; i++)
            {
                string title,
                       comment;
                string _temp;
                _mainList[i].TagItem.PropsGet("title", out _temp);
                if (_temp == null)
                {
                    _mainList[i].TagItem.PropsGet("file::info::metadata.title", out title);
                    if (title == null)
                    {
                        title = "Direct Take Title";
                    }
                    else
                    {
                        _mainList[i].TagItem.PropsSet("title", title);
                    }
                }
                else
                {
                    title = _temp;
                }


                _mainList[i].TagItem.PropsGet("comment", out _temp);
                if (_temp == null)
                {
                    _mainList[i].TagItem.PropsGet("file::info::metadata.comment", out comment);
                    if (comment == null)
                    {
                        comment = "Direct Take Comments";
                    }
                    else
                    {
                        _mainList[i].TagItem.PropsSet("comment", comment);
                    }
                }
                else
                {
                    comment = _temp;
                }

                // Getnexttitle also checks metadata for the following item, which has not been
                // processed yet in this pass.
                var nextTitle = Getnexttitle(i);

                // Each block gets its text, a "text" field, a block name and a 0.5 ramp; the entry
                // blocks share "block-title".
                _mainList[i].TagItem.PropsSet("cg::title", title);
                _mainList[i].TagItem.PropsSet("cg::title::text", "text");
                _mainList[i].TagItem.PropsSet("cg::title::cg-block", "block-title");
                _mainList[i].TagItem.PropsSet("cg::title::cg-time-ramp", "0.5");

                _mainList[i].TagItem.PropsSet("cg::comment", comment);
                _mainList[i].TagItem.PropsSet("cg::comment::cg-block", "block-title");
                _mainList[i].TagItem.PropsSet("cg::comment::text", "text");
                _mainList[i].TagItem.PropsSet("cg::comment::cg-time-ramp", "0.5");


                // Exit blocks repeat this item's title and comment, while titlenex carries the
                // following item's title.
                _mainList[i].TagItem.PropsSet("cg::exittitle", title);
                _mainList[i].TagItem.PropsSet("cg::exittitle::text", "text");
                _mainList[i].TagItem.PropsSet("cg::exittitle::cg-block", "block-exittitle");
                _mainList[i].TagItem.PropsSet("cg::exittitle::cg-time-ramp", "0.5");

                _mainList[i].TagItem.PropsSet("cg::exitcomment", comment);
                _mainList[i].TagItem.PropsSet("cg::exitcomment::text", "text");
                _mainList[i].TagItem.PropsSet("cg::exitcomment::cg-block", "block-exittitle");
                _mainList[i].TagItem.PropsSet("cg::exitcomment::cg-time-ramp", "0.5");

                _mainList[i].TagItem.PropsSet("cg::titlenex", nextTitle);
                _mainList[i].TagItem.PropsSet("cg::titlenex::text", "text");
                _mainList[i].TagItem.PropsSet("cg::titlenex::cg-block", "block-nex");
                _mainList[i].TagItem.PropsSet("cg::titlenex::cg-time-ramp", "0.5");
            }
            // UpdateProperties touches controls, so it is marshalled to the UI thread; Invoke
            // blocks this worker until it returns.
            this.Dispatcher.Invoke(new Action(UpdateProperties));
        }

        /// <summary>
        /// Wraps around: the last item gets the first item's title. With 3 items, index 2 reads
        /// item 0, and a single item reads its own title. The wrap case skips metadata because
        /// UpdateListBody has already copied item 0's metadata into "title" when it reaches the
        /// last index.
        /// </summary>
        string Getnexttitle(int index)
        {
            string next;

            if (index == (_mainList.Count - 1))
            {
                _mainList[0].TagItem.PropsGet("title", out next);
                if (next != null)
                {
                    return next;
                }
                next = "Direct Take Title";
            }
            else
            {
                _mainList[index + 1].TagItem.PropsGet("title", out next);
                if (next == null)
                {
                    _mainList[index + 1].TagItem.PropsGet("file::info::metadata.title", out next);
                }
                if (next != null)
                {
                    return next;
                }
                next = "Direct Take Title";
            }

            return next;
        }

        #endregion
    }
}
