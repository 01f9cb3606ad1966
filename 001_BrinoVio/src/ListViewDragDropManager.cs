/*
 * Hooks a ListView's mouse and drag events in its constructor. Pressing on a row arms a drag, and
 * moving past the system drag distance starts DoDragDrop with that row's data. During DragOver,
 * for rows and for files alike, the row under the cursor gets a top margin as a gap and dropIndex
 * records it. When a row is dropped, the item moves in the bound ObservableCollection, the SDK
 * playlist and the timeline items, then position texts and the timeline are refreshed.
 * SetPlaylistObject must be called before a row is dropped, since MoveItem uses those references.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MPLATFORMLib;

namespace BrinoVio
{
    /// <summary>
    /// Drag-reorders the rows of a ListView whose ItemsSource is an ObservableCollection&lt;T&gt;, and shows where
    /// dragged rows or files will land (a gap above the row under the cursor; dropIndex is its index, -1 for the end).
    /// A moved row also moves in the SDK playlist and on the timeline given to SetPlaylistObject.
    /// </summary>
    public class ListViewDragDropManager<T> where T : class
    {
        /// <summary>
        /// The top margin given to the row under the cursor, opening a gap where the drop will
        /// land.
        /// </summary>
        private const double GapHeight = 20d;

        private readonly ListView _listView;

        private MPlaylistClass _mainPlaylist;
        private ObservableCollection<GeneralControl.PlaylistItem> _playlistItems;
        private Timeline _timeline;
        private ObservableCollection<TimelineItem> _timelineItems;

        private bool _canInitiateDrag;
        private int _indexToDrag;
        private Point _downPoint;
        private bool _isDragging;

        /// <summary>
        /// The index shown under the cursor during a drag; -1 means past the last row, and it is
        /// reset to -1 after a row drop.
        /// </summary>
        public int dropIndex = -1;

        public ListViewDragDropManager(ListView listView)
        {
            _listView = listView;
            _listView.AllowDrop = true;
            _listView.PreviewMouseLeftButtonDown += ListView_PreviewMouseLeftButtonDown;
            _listView.PreviewMouseMove += ListView_PreviewMouseMove;
            _listView.DragOver += ListView_DragOver;
            _listView.DragLeave += ListView_DragLeave;
            _listView.Drop += ListView_Drop;
        }

        public void SetPlaylistObject(MPlaylistClass playlist, ObservableCollection<GeneralControl.PlaylistItem> playlistItems, Timeline timeline, ObservableCollection<TimelineItem> timelineItems)
        {
            _mainPlaylist = playlist;
            _playlistItems = playlistItems;
            _timeline = timeline;
            _timelineItems = timelineItems;
        }

        public void ClearMargins()
        {
            for (var i = 0; i < _listView.Items.Count; i++)
            {
                var row = GetListViewItem(i);
                if (row != null)
                {
                    row.Margin = new Thickness(0);
                }
            }
        }

        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _downPoint = e.GetPosition(_listView);
            _indexToDrag = IndexAt(_downPoint);
            // A drag can start only from a row and only on a single click, so a double-click never
            // starts one.
            _canInitiateDrag = _indexToDrag > -1 && e.ClickCount == 1;
        }

        private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!_canInitiateDrag || _isDragging || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var pt = e.GetPosition(_listView);
            // The drag begins only once the cursor leaves the system's minimum drag rectangle in X
            // or Y.
            if (Math.Abs(pt.X - _downPoint.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(pt.Y - _downPoint.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            var dataItem = (T)_listView.Items[_indexToDrag];
            _isDragging = true;
            // DoDragDrop blocks until the drag ends; the finally resets state and removes the gap
            // even if the drag is cancelled or throws.
            try
            {
                DragDrop.DoDragDrop(_listView, new DataObject(typeof(T), dataItem), DragDropEffects.Move);
            }
            finally
            {
                _isDragging = false;
                _canInitiateDrag = false;
                ClearMargins();
            }
        }

        private void ListView_DragOver(object sender, DragEventArgs e)
        {
            bool isRow = e.Data.GetDataPresent(typeof(T));
            if (!isRow && !e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            // Rows are moved and files are copied.
            e.Effects = isRow ? DragDropEffects.Move : DragDropEffects.Copy;
            dropIndex = IndexAt(e.GetPosition(_listView));
            // Margins are cleared first, so at most one gap shows.
            ClearMargins();
            var row = GetListViewItem(dropIndex);
            if (row != null)
            {
                row.Margin = new Thickness(0, GapHeight, 0, 0);
            }
            e.Handled = true;
        }

        private void ListView_DragLeave(object sender, DragEventArgs e)
        {
            var pt = e.GetPosition(_listView);
            // DragLeave can be raised while the cursor is still over the list, so only a point
            // outside its bounds clears the gap.
            if (pt.X < 0 || pt.Y < 0 || pt.X >= _listView.ActualWidth || pt.Y >= _listView.ActualHeight)
            {
                ClearMargins();
            }
        }

        private void ListView_Drop(object sender, DragEventArgs e)
        {
            // Files dropped from outside are added by the list's owner at dropIndex; only own rows are moved here.
            if (!e.Data.GetDataPresent(typeof(T)))
            {
                return;
            }

            var dataItem = e.Data.GetData(typeof(T)) as T;
            int oldIndex = _listView.Items.IndexOf(dataItem);
            int newIndex = IndexAt(e.GetPosition(_listView));
            // The target is the slot above the hovered row, and moving an item down shifts the
            // later rows up by one, so one is subtracted. For example, dragging row 1 onto row 4
            // gives 3. A drop past the end gives the last index.
            newIndex = newIndex < 0 ? _listView.Items.Count - 1 : (newIndex > oldIndex ? newIndex - 1 : newIndex);
            ClearMargins();
            dropIndex = -1;
            e.Handled = true;
            // If the item is not found or the position does not change, nothing moves.
            if (oldIndex < 0 || newIndex == oldIndex)
            {
                return;
            }

            MoveItem(oldIndex, newIndex);
            _listView.SelectedIndex = newIndex;
        }

        private void MoveItem(int fromIndex, int toIndex)
        {
            ((ObservableCollection<T>)_listView.ItemsSource).Move(fromIndex, toIndex);
            // The playlist receives the start index and the shift toIndex - fromIndex, for example
            // 2 for a move from 1 to 3.
            _mainPlaylist.PlaylistReorder(fromIndex, toIndex - fromIndex);

            // The timeline list can be shorter than the playlist, so it moves only when both
            // indexes fall inside it.
            if (fromIndex < _timelineItems.Count && toIndex < _timelineItems.Count)
            {
                _timelineItems.Move(fromIndex, toIndex);
            }

            UpdatePositions();
            _timeline.UpdateTimeline();
        }

        /// <summary>
        /// Rebuilds each row's Position text from the first value of ItemPosGet as hh:mm:ss; for
        /// example 3725.4 gives 01:02:05.
        /// </summary>
        private void UpdatePositions()
        {
            foreach (var item in _playlistItems)
            {
                double dDuration;
                int index;
                item.TagItem.ItemPosGet(out dDuration, out index);
                var time = TimeSpan.FromSeconds(dDuration);
                item.Position = $"{time.Hours:D2}:{time.Minutes:D2}:{time.Seconds:D2}";
            }
        }

        private ListViewItem GetListViewItem(int index)
        {
            // Containers exist only after generation, and only for rows that are realized;
            // otherwise the result is null.
            if (index < 0 || _listView.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return _listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        /// <summary>
        /// The row at a point of the ListView, its gap above included; -1 below the last row.
        /// </summary>
        private int IndexAt(Point point)
        {
            for (var i = 0; i < _listView.Items.Count; ++i)
            {
                var item = GetListViewItem(i);
                // Rows that are hidden or not realized cannot be hit and are skipped.
                if (item == null || !item.IsVisible)
                {
                    continue;
                }
                var top = item.TranslatePoint(new Point(0, 0), _listView).Y;
                // Example: a row whose top is at 40 with a 20-unit gap matches 20 ≤ y < 40 + its
                // height.
                if (point.Y >= top - item.Margin.Top && point.Y < top + item.ActualHeight)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
