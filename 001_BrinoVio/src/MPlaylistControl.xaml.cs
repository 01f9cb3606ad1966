using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BrinoVio.Properties;
using Microsoft.Win32;
using MPLATFORMLib;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using Mouse = System.Windows.Input.Mouse;
using Window = System.Windows.Window;

namespace BrinoVio
{
    /// <summary>
    /// Interaction logic for MPlaylistControl.xaml
    /// </summary>
    public partial class MPlaylistControl : UserControl
    {
        /// <summary>
        /// Row model for the grid. It wraps one playlist MItem and shows it as display strings; the
        /// Inparams and Outpoint setters push edits back into that item and raise PropertyChanged
        /// so the bound cells refresh.
        /// </summary>
        public class PlaylistItem : INotifyPropertyChanged
        {
            private string _position;
            private string _name;
            private string _inparams;
            private string _outpoint;
            /// <summary>
            /// TagItem must be assigned before Inparams or Outpoint, because both setters call into
            /// it.
            /// </summary>
            private MItem _tagItem;

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                // Copying the delegate to a local first means that a subscriber removed between
                // the null check and the call cannot cause a null invocation.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null) handler(this, e);
            }

            public string Position
            {
                get { return _position; }
                set
                {
                    _position = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Position"));
                }
            }

            public string Name
            {
                get { return _name; }
                set
                {
                    _name = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Name"));
                }
            }

            /// <summary>
            /// Holds the in-point text for media items or the command parameters for command items.
            /// The setter asks the MItem for its type on every assignment to decide which.
            /// </summary>
            public string Inparams
            {
                get { return _inparams; }
                set
                {
                    eMItemType ItemType;

                    TagItem.ItemTypeGet(out ItemType);

                    if (ItemType == eMItemType.eMPIT_Command)
                    {
                        // For a command item, Name is passed as the command and the new value as
                        // its parameters, so Name should already hold the command text.
                        TagItem.ItemCommandSet(Name, value, null);
                        _inparams = value;
                    }
                    else
                    {
                        try
                        {
                            // If Outpoint has never been set, the out-point sent is 0. The add
                            // handlers set Inparams to "0" first, which gives FileInOutSet(the
                            // in-point parsed from "0", 0).
                            double inPoint = MHelpers.ParsePos(value);
                            double outPoint = 0;
                            if (Outpoint != null)
                            {
                                outPoint = MHelpers.ParsePos(Outpoint);
                            }

                            TagItem.FileInOutSet(inPoint, outPoint);
                            // The stored text is re-formatted from the parsed number, so the cell
                            // shows what MHelpers.PosToString produces rather than the raw typed
                            // text.
                            _inparams = MHelpers.PosToString(inPoint);
                        }
                        catch
                        {
                            
                        }
                    }

                    // This is raised even when parsing failed above and _inparams was left
                    // unchanged, so a rejected edit makes the binding re-read and show the
                    // previous value.
                    OnPropertyChanged(new PropertyChangedEventArgs("Inparams"));
                }
            }

            /// <summary>
            /// The setter re-reads the current Inparams text so that both points are written
            /// together; the item is always given an in/out pair.
            /// </summary>
            public string Outpoint
            {
                get { return _outpoint; }
                set
                {
                    // Unlike in Inparams, parse errors or item errors here are not caught and
                    // reach the caller.
                    double outPoint = MHelpers.ParsePos(value);
                    double inPoint = MHelpers.ParsePos(Inparams);

                    TagItem.FileInOutSet(inPoint, outPoint);
                    _outpoint = MHelpers.PosToString(outPoint);
                    OnPropertyChanged(new PropertyChangedEventArgs("Outpoint"));
                }
            }

            public MItem TagItem
            {
                get { return _tagItem; }
                set
                {
                    _tagItem = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TagItem"));
                }
            }
        }

        /// <summary>
        /// Matches the GetPosition method of both mouse and drag event args, so the same row
        /// hit-test serves the press that starts a drag and the drop that ends it.
        /// </summary>
        public delegate Point GetDragDropPosition(IInputElement theElement);

        /// <summary>
        /// Playlist driven by this control. It is assigned in SetControlledObject, which must run
        /// before any button, drop or key handler uses it.
        /// </summary>
        private IMPlaylist _subPlaylist;

        /// <summary>
        /// Rows of the grid. Each one is added or moved together with the matching _subPlaylist
        /// call, so a row index is also used as the playlist index when rows are reordered.
        /// </summary>
        private readonly ObservableCollection<PlaylistItem> _subplaylistItems = new ObservableCollection<PlaylistItem>();
        /// <summary>
        /// Index of the row a drag started from, or -1 when no row drag is in progress.
        /// Playlist_Drop reads it to tell a row move from an external file drop.
        /// </summary>
        private int _prevRowIndex = -1;

        public MPlaylistControl()
        {
            InitializeComponent();

            PlaylistTable.ItemsSource = _subplaylistItems;
        }

        public void SetControlledObject(object pObject)
        {
            // Loading runs on a separate thread, and GetList hands each row over to the UI thread.
            _subPlaylist = (IMPlaylist)pObject;

            Thread threadGetList = new Thread(GetList) { Name = "LoadingSubplaylist" };
            threadGetList.Start();
        }

        /// <summary>
        /// Hit-tests one row. A null row makes GetDescendantBounds throw, and that is reported as
        /// "not on this row".
        /// </summary>
        private static bool IsTheMouseOnTargetRow(Visual theTarget, GetDragDropPosition pos)
        {
            Rect posBounds = new Rect();
            Point mousePos = new Point();
            try
            {
                posBounds = VisualTreeHelper.GetDescendantBounds(theTarget);
                mousePos = pos((IInputElement)theTarget);
            }
            catch
            {
                return false;
            }
            return posBounds.Contains(mousePos);
        }

        private DataGridRow GetDataGridRowItem(int index)
        {
            // Until the generator has built the row containers there is nothing to hit-test, so
            // every index gives null.
            if (PlaylistTable.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return null;
            }

            return PlaylistTable.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }

        /// <summary>
        /// Scans the rows in order and returns the first one under the pointer, or -1 when none is,
        /// for example over empty space below the last row.
        /// </summary>
        private int GetDataGridItemCurrentRowIndex(GetDragDropPosition pos)
        {
            int curIndex = -1;
            for (int i = 0; i < PlaylistTable.Items.Count; i++)
            {
                DataGridRow item = GetDataGridRowItem(i);
                if (IsTheMouseOnTargetRow(item, pos))
                {
                    curIndex = i;
                    break;
                }
            }
            return curIndex;
        }

        private void Playlist_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on anything other than a TextBlock (cell text) clears the selection and
            // returns, so only a press on cell text can begin a row drag.
            DependencyObject originalSource = Mouse.DirectlyOver as DependencyObject;

            if (originalSource != null)
            {
                if (!originalSource.ToString().Contains("TextBlock"))
                {
                    PlaylistTable.UnselectAll();
                    return;
                }
            }

            _prevRowIndex = GetDataGridItemCurrentRowIndex(e.GetPosition);
            if (_prevRowIndex < 0)
                return;

            PlaylistTable.SelectedIndex = _prevRowIndex;

            var selectedItem = PlaylistTable.Items[_prevRowIndex] as PlaylistItem;
            if (selectedItem == null)
                return;

            // DoDragDrop blocks until the drop finishes, so Playlist_Drop runs while _prevRowIndex
            // still holds the source row. It is reset to -1 only afterwards.
            if (DragDrop.DoDragDrop(PlaylistTable, selectedItem, DragDropEffects.Move) != DragDropEffects.None)
            {
                PlaylistTable.SelectedItem = selectedItem;
            }
            _prevRowIndex = -1;
        }

        private void Playlist_Drop(object sender, DragEventArgs e)
        {
            // Files dragged in from outside are appended one at a time to the end of both the
            // playlist and the grid. A file that fails is reported and skipped.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                Cursor lastCursor = Cursor;
                Cursor = Cursors.Wait;


                foreach (string file in files)
                {
                    int ppDwId = -1;
                    MItem poItem;

                    try
                    {
                        _subPlaylist.PlaylistAdd(null, file, "", ref ppDwId, out poItem);
                    }
                    catch(Exception)
                    {
                        CustomMessage.Display(Properties.Resources.File + file + Properties.Resources.CantAddToPlaylist, Window.GetWindow(this));
                        continue;
                    }

                    // The display name is the text after the last backslash. With no backslash,
                    // LastIndexOf gives -1 and the whole string is used.
                    PlaylistItem newItem = new PlaylistItem { Name = file.Substring(file.LastIndexOf("\\", StringComparison.Ordinal) + 1), TagItem = poItem };

                    M_DATETIME pcXOffset;
                    M_DATETIME pcXRealDuration;
                    eMStartType peMStartType;
                    poItem.ItemTimesGet(out pcXOffset, out pcXRealDuration, out peMStartType);

                    newItem.Position = MHelpers.ToString(pcXOffset);
                    // Inparams is set before Outpoint, so the first FileInOutSet call sees a null
                    // Outpoint and uses 0.
                    newItem.Inparams = "0";
                    newItem.Outpoint = "0";

                    _subplaylistItems.Add(newItem);
                }
                Cursor = lastCursor;
            }

            // An external file drop leaves _prevRowIndex at -1, so the row move below only runs
            // for drags that began on a row.
            if (_prevRowIndex < 0)
                return;

            int index = GetDataGridItemCurrentRowIndex(e.GetPosition);
            if (index < 0)
                return;
            if (index == _prevRowIndex)
                return;

            // The grid move and the playlist move use the same source and target. Dragging row 1
            // onto row 4 moves the row to index 4 and calls PlaylistReorder(1, 3).
            PlaylistItem droppedData = _subplaylistItems[_prevRowIndex];
            _subplaylistItems.RemoveAt(_prevRowIndex);
            _subplaylistItems.Insert(index, droppedData);

            _subPlaylist.PlaylistReorder(_prevRowIndex, (index - _prevRowIndex));

            // Offsets are read back from every item after the move rather than computed here.
            UpdatePositions();
        }

        private void Playlist_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (PlaylistTable.SelectedIndex < 0)
                return;

            if (e.Key == Key.Delete)
            {
                // The count is read once, up front. Each pass removes the first selected item from
                // the playlist and the row at SelectedIndex from the grid, relying on the
                // selection shrinking as rows leave the collection.
                int count = PlaylistTable.SelectedItems.Count;
                IList selectedItems = PlaylistTable.SelectedItems;

                for (int i = 0; i < count; i++)
                {
                    _subPlaylist.PlaylistRemove(((PlaylistItem)selectedItems[0]).TagItem);
                    _subplaylistItems.RemoveAt(PlaylistTable.SelectedIndex);
                }
                UpdatePositions();
            }
        }

        /// <summary>
        /// Refreshes only the Position column from each item's offset in the playlist; names and
        /// in/out points keep their current text.
        /// </summary>
        private void UpdatePositions()
        {
            foreach (PlaylistItem item in _subplaylistItems)
            {
                M_DATETIME pcXOffset;
                M_DATETIME pcXRealDuration;
                eMStartType peMStartType;
                item.TagItem.ItemTimesGet(out pcXOffset, out pcXRealDuration, out peMStartType);

                item.Position = MHelpers.ToString(pcXOffset);
            }
        }

        /// <summary>
        /// Runs on the loader thread. It reads every existing playlist entry, builds its row off
        /// the UI thread, and adds each row through Dispatcher.Invoke, so rows appear in playlist
        /// order.
        /// </summary>
        public void GetList()
        {
            int count;
            double pdwCurrentPos;

            _subPlaylist.PlaylistGetCount(out count, out pdwCurrentPos);

            for (int i = 0; i < count; i++)
            {
                double dwPos;
                string pbsName;
                MItem poItem;

                _subPlaylist.PlaylistGetByIndex(i, out dwPos, out pbsName, out poItem);

                // TagItem is set in the initializer because the Inparams and Outpoint setters
                // below call into it.
                PlaylistItem newItem = new PlaylistItem { TagItem = poItem };

                eMItemType pdwType;
                poItem.ItemTypeGet(out pdwType);

                M_DATETIME pcXOffset;
                M_DATETIME pcXRealDuration;
                eMStartType peMStartType;
                poItem.ItemTimesGet(out pcXOffset, out pcXRealDuration, out peMStartType);

                newItem.Position =  MHelpers.ToString(pcXOffset);

                if (pdwType != eMItemType.eMPIT_Command)
                {
                    string name = pbsName.Substring(pbsName.LastIndexOf('\\') + 1);

                    double inPoint;
                    double outPoint;
                    double duration;
                    poItem.FileInOutGet(out inPoint, out outPoint, out duration);
                    
                    
                    newItem.Name = name;
                    // In/out values are passed as invariant-culture text and then re-formatted by
                    // the setters, which also write the same pair back to the item.
                    newItem.Inparams = inPoint.ToString(CultureInfo.InvariantCulture);
                    newItem.Outpoint = outPoint.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    string parameters;
                    object pdwAttrType;
                    // For command items pbsName is overwritten with the command name, which
                    // becomes the row's Name. Outpoint stays null for these rows.
                    poItem.ItemCommandGet(out pbsName, out parameters, out pdwAttrType);
                    newItem.Name = pbsName;
                    newItem.Inparams = parameters;
                }

                Dispatcher.Invoke(new Action(() => _subplaylistItems.Add(newItem)));
            }
        }

        /// <summary>
        /// Adds a live item, lets the user configure it in FormLive, and then names the row after
        /// the video device if the item is running.
        /// </summary>
        private void buttonAddLive_Click(object sender, RoutedEventArgs e)
        {
            int ppDwId = -1;
            MItem itemLive;
            // The item is added to the playlist before the dialog opens, so it stays in the
            // playlist whatever happens in the dialog.
            _subPlaylist.PlaylistAdd(null, "my_live", "live", ref ppDwId, out itemLive);

            FormLive liveWnd = new FormLive { m_pDevice = itemLive, Owner = Window.GetWindow(this) };
            liveWnd.ShowDialog();

            eMState devState;
            ((IMObject)itemLive).ObjectStateGet(out devState);

            string devName;
            string vDevPath;
            int vVideoPinNum;

            // A device that is not running gets the resource placeholder name instead of a device
            // name.
            if (devState == eMState.eMS_Running)
            {
                ((IMDevice)itemLive).DeviceGet("video", out devName, out vDevPath, out vVideoPinNum);
            }
            else
            {
                devName = Properties.Resources.NotConfiguredDevice;
            }

            PlaylistItem newItem = new PlaylistItem {Name = devName, TagItem = itemLive};

            M_DATETIME pcXOffset;
            M_DATETIME pcXRealDuration;
            eMStartType peMStartType;
            itemLive.ItemTimesGet(out pcXOffset, out pcXRealDuration, out peMStartType);

            newItem.Position = MHelpers.ToString(pcXOffset);
            newItem.Inparams = "0";
            newItem.Outpoint = "0";

            _subplaylistItems.Add(newItem);
        }

        private void ButtonAddUrl_Click(object sender, RoutedEventArgs e)
        {
            AddURLForm addURLWnd = new AddURLForm {Owner = Window.GetWindow(this)};
            bool? ret = addURLWnd.ShowDialog();

            // ShowDialog returns a nullable bool, and only an explicit true adds the URL.
            if (ret != null && (bool) ret)
            {
                MItem poItem;
                int ppDwId;

                try
                {
                    ppDwId = -1;
                    // Any failure while adding the URL or reading its times shows the bad-stream
                    // message, and no row is added.
                    _subPlaylist.PlaylistAdd(null, addURLWnd.URL, "", ref ppDwId, out poItem);

                    PlaylistItem newItem = new PlaylistItem {Name = addURLWnd.URL, TagItem = poItem};

                    M_DATETIME pcXOffset;
                    M_DATETIME pcXRealDuration;
                    eMStartType peMStartType;
                    poItem.ItemTimesGet(out pcXOffset, out pcXRealDuration, out peMStartType);

                    newItem.Position = MHelpers.ToString(pcXOffset);
                    newItem.Inparams = "0";
                    newItem.Outpoint = "0";

                    _subplaylistItems.Add(newItem);
                }
                catch (Exception)
                {
                    CustomMessage.Display(Properties.Resources.BadStream, Window.GetWindow(this));
                }
            }
        }

        private void ButtonAddFile_Click(object sender, RoutedEventArgs e)
        {
            // Multiselect lets several files be added in one pass. The filters list one container
            // type each, and MP4 comes first, so it is the one shown by default.
            OpenFileDialog openFileDialog1 = new OpenFileDialog
                {
                    Multiselect = true,
                    Filter =
                        "MPEG-4 Files (*.mp4)|*.mp4" +
                        "|MOV Files (*.mov)|*.mov" +
                        "|MXF Files (*.mxf)|*.mxf" +
                        "|MPEG-2 Files (*.mpg)|*.mpg" +
                        "|MPEG-2 TS Files (*.ts)|*.ts" +
                        "|MKV Files (*.mkv)|*.mkv" +
                        "|WebM Files (*.webm)|*.webm" +
                        "|AVI Files (*.avi)|*.avi" +
                        "|DV Files (*.dv)|*.dv" +
                        "|GXF Files (*.gxf)|*.gxf" +
                        "|VOB Files (*.vob)|*.vob" +
                        "|ASF Files (*.asf)|*.asf" +
                        "|WMV Files (*.wmv)|*.wmv"
                };

            bool? ret = openFileDialog1.ShowDialog();

            if (ret != null && (bool) ret)
            {
                Cursor lastCursor = Cursor;
                Cursor = Cursors.Wait;

                string[] paths = openFileDialog1.FileNames;

                foreach (string path in paths)
                {
                    int ppDwId = -1;
                    MItem poItem;

                    try
                    {
                        // Same per-file add as the drop handler: a failure is reported and skipped
                        // while the remaining files are still added.
                        _subPlaylist.PlaylistAdd(null, path, "", ref ppDwId, out poItem);
                    }
                    catch(Exception)
                    {
                        CustomMessage.Display(Properties.Resources.File + path + Properties.Resources.CantAddToPlaylist, Window.GetWindow(this));
                        continue;
                    }

                    PlaylistItem newItem = new PlaylistItem { Name = path.Substring(path.LastIndexOf("\\", StringComparison.Ordinal) + 1), TagItem = poItem };

                    M_DATETIME pcXOffset;
                    M_DATETIME pcXRealDuration;
                    eMStartType peMStartType;
                    poItem.ItemTimesGet(out pcXOffset, out pcXRealDuration, out peMStartType);

                    newItem.Position = MHelpers.ToString(pcXOffset);
                    newItem.Inparams = "0";
                    newItem.Outpoint = "0";

                    _subplaylistItems.Add(newItem);
                }
                // The previous cursor is restored once every selected file has been processed.
                Cursor = lastCursor;
            }
        }

        /// <summary>
        /// Opens the editor that matches the selected item's type, then copies the edited values
        /// from the item back into its row.
        /// </summary>
        private void ButtonSetting_Click(object sender, RoutedEventArgs e)
        {
            if (PlaylistTable.SelectedIndex < 0)
                return;

            // SelectedIndex is used directly as the index into _subplaylistItems, which relies on
            // the grid order matching the collection order.
            MItem item = _subplaylistItems[PlaylistTable.SelectedIndex].TagItem;

            eMItemType type;
            item.ItemTypeGet(out type);

            switch (type)
            {
                case eMItemType.eMPIT_File:
                {
                    FormFileName fileWnd = new FormFileName {Owner = Window.GetWindow(this), isSubPlaylist = true};
                    fileWnd.SetControlledObject((MFile)item);
                    fileWnd.ShowDialog();

                    string pbsFileName;
                    item.FileNameGet(out pbsFileName);

                    double inPoint;
                    double outPoint;
                    double Duration;
                    item.FileInOutGet(out inPoint, out outPoint, out Duration);

                    // Each setter writes the pair back through FileInOutSet. Inparams is assigned
                    // first, so it is paired with the old Outpoint text until the next line writes
                    // the new out-point.
                    _subplaylistItems[PlaylistTable.SelectedIndex].Inparams = MHelpers.PosToString(inPoint);
                    _subplaylistItems[PlaylistTable.SelectedIndex].Outpoint = MHelpers.PosToString(outPoint);
                    // The name is taken again from the item, since the file may have been changed
                    // in the dialog.
                    _subplaylistItems[PlaylistTable.SelectedIndex].Name = pbsFileName.Substring(pbsFileName.LastIndexOf("\\", StringComparison.Ordinal) + 1);
                    _subplaylistItems[PlaylistTable.SelectedIndex].TagItem = item;
                }
                break;
                case eMItemType.eMPIT_Live:
                {
                    FormLive liveWnd = new FormLive {m_pDevice = item, Owner = Window.GetWindow(this)};
                    liveWnd.ShowDialog();

                    eMState devState;
                    ((IMObject)item).ObjectStateGet(out devState);

                    string devName;
                    string vDevPath;
                    int vVideoPinNum;

                    if (devState == eMState.eMS_Running)
                    {
                        ((IMDevice)item).DeviceGet("video", out devName, out vDevPath, out vVideoPinNum);
                    }
                    else
                    {
                        devName = Properties.Resources.NotConfiguredDevice;
                    }

                    // The live row is renamed in the same way as when it was added: device name if
                    // running, placeholder otherwise.
                    _subplaylistItems[PlaylistTable.SelectedIndex].Name = devName;
                    _subplaylistItems[PlaylistTable.SelectedIndex].TagItem = item;
                }
                break;
                case eMItemType.eMPIT_Playlist:
                    {
                        // Nested playlists are edited in their own window, and the row is not
                        // refreshed afterwards.
                        FormPlaylist playlistWnd = new FormPlaylist { MpPlaylist = (IMPlaylist)item, Owner = Window.GetWindow(this) };
                        playlistWnd.ShowDialog();
                    }
                    break;
                case eMItemType.eMPIT_Command:
                {
                    FormCommand commandWnd = new FormCommand { MPPlaylistItem = item, Owner = Window.GetWindow(this) };
                    commandWnd.ShowDialog();

                    string command;
                    string parameters;
                    object attrType;
                    item.ItemCommandGet(out command, out parameters, out attrType);
                    // Only the name is refreshed. The parameters shown in Inparams keep their old
                    // text.
                    _subplaylistItems[PlaylistTable.SelectedIndex].Name = command;
                    _subplaylistItems[PlaylistTable.SelectedIndex].TagItem = item;
                }
                break;
            }
        }
    }
}
