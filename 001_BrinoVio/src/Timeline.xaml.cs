/*
 * Draws a scrolling playlist timeline in which each 60-pixel block stands for _interval seconds.
 * SetControlledObject must be called first: it binds the TimelineItem collection, keeps the
 * playlist and starts a timer that moves the item strip to the playlist position. FillTimelineBack
 * lays out time-labelled background blocks and animates them left. Each finished animation appends
 * one block, drops the first and restarts, so the background keeps scrolling. UpdateTimeline and
 * ScaleTimeline change _interval, then rebuild the background and resize the items on background
 * threads that hand the work to the UI dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using static BrinoVio.GeneralControl;
using MPLATFORMLib;

namespace BrinoVio
{
    public partial class Timeline
    {
        /// <summary>
        /// Ladder of seconds-per-block values in ascending order; the intervals arrays below rely
        /// on this order to find the next larger step by a linear scan.
        /// </summary>
        private const long IntervalSecond = 1L;
        private const long IntervalTwoSeconds = 2L;
        private const long IntervalFiveSeconds = 5L;
        private const long IntervalTenSeconds = 10L;
        private const long IntervalQuarter = 15L;
        private const long IntervalHalfMinute = 30L;
        private const long IntervalMinute = 60L;
        private const long IntervalTwoMinutes = 120L;
        private const long IntervalFiveMinutes = 300L;
        private const long IntervalTenMinutes = 600L;
        private const long IntervalQuarterHour = 900L;
        private const long IntervalHalfHour = 1800L;
        private const long IntervalHour = 3600L;
        private const long IntervalTwoHours = 7200L;

        private IMPlaylist _mPPlaylist;
        /// <summary>
        /// Seconds per 60-pixel block, so the scroll rate is 60 / _interval pixels per second.
        /// </summary>
        private double _interval = 60.0;
        private ObservableCollection<PlaylistItem> playlistCollection = new ObservableCollection<PlaylistItem>();
        private DispatcherTimer _timelineTimer;
        private ObservableCollection<TimelineItem> timelineCollection;

        /// <summary>
        /// Counts the blocks created since the last fill. Block n is labelled _currDateTime + (n -
        /// 5) * _interval - _intervalOffset, which puts the aligned current time five blocks (300
        /// px) in.
        /// </summary>
        private int _index;
        private DateTime _currDateTime;
        /// <summary>
        /// Seconds already elapsed in the current interval when the background was filled.
        /// </summary>
        private double _intervalOffset;
        private int scaleFactor = 1;
        private ThicknessAnimation _anima;
        /// <summary>
        /// False until UpdateTimeline first runs; after that, UpdateTimeline recomputes the
        /// interval only when the playlist holds exactly one item.
        /// </summary>
        private bool isFirstCall;
        /// <summary>
        /// Prevents AddNewBlocks from adding blocks before the first fill has set _index,
        /// _currDateTime and the offset.
        /// </summary>
        private bool isFilled;

        public Timeline()
        {
            InitializeComponent();
        }

        public void SetControlledObject(object source, ObservableCollection<PlaylistItem> sourceCollection, ObservableCollection<TimelineItem> bindingCollection)
        {
            timelineCollection = bindingCollection;
            ItemStackPanel.ItemsSource = timelineCollection;
            _mPPlaylist = (IMPlaylist)source;
            playlistCollection = sourceCollection;
            // About 30 position updates per second.
            _timelineTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 33) };
            _timelineTimer.Tick += timelineTimer_Tick;
            _timelineTimer.Start();
        }

        public void FillTimelineBack()
        {
            // Invoke is needed because UpdateTimeline and ScaleTimeline call this method from
            // worker threads.
            TimelineBackGround.Dispatcher.Invoke(DispatcherPriority.Input, new Action(() =>
            {
                _index = 0;
                TimelineBackGround.Children.Clear();
                // Clearing the running margin animation lets the margin be set directly below.
                TimelineBackGround.BeginAnimation(MarginProperty, null);
                TimelineBackGround.Margin = new Thickness(0, 0, 0, 0);
                _currDateTime = DateTime.Now;
                // Every ladder value divides 86400, so whole days, hours and minutes drop out of
                // the modulo. For example, at 10:00:45 with _interval 60 the offset is 45.
                TimeSpan span = new TimeSpan(_currDateTime.Day, _currDateTime.Hour, _currDateTime.Minute, _currDateTime.Second);
                _intervalOffset = span.TotalSeconds % _interval;
     
                // Moves blocks left so their edges fall on interval boundaries: an offset of 45 s
                // at 60 s per block gives -45 px.
                TimelineBackGround.Margin = new Thickness(-_intervalOffset * 60.0 / _interval, 0, 0, 0);   //left indent
                // Adds max + 2 blocks, enough to cover the width plus spare blocks for scrolling.
                // A width of 600 gives 12 blocks.
                int max = (int)(Width / 60.0);
                for (int i = 0; i <= max + 1; i++)
                {
                    TimelineBackgoundPart tBackPart = new TimelineBackgoundPart { Width = 60.0, PartTime = { Content = _currDateTime.AddSeconds(((_index - 5) * _interval) - _intervalOffset).ToLongTimeString() } };
                    TimelineBackGround.Children.Add(tBackPart);
                    _index++;
                }

                // The first leg covers only the rest of the current interval. With 45 s elapsed at
                // _interval 60, it goes from -45 to -60 px in 15 s, the same speed as later legs.
                _anima = new ThicknessAnimation { From = new Thickness(-_intervalOffset * 60.0 / _interval, 0, 0, 0), To = new Thickness(-60.0, 0, 0, 0) };
                TimeSpan spanInterval = new TimeSpan(0, 0, 0, 0, (int)(1000 * (_interval - _intervalOffset)));
                _anima.Duration = new Duration(spanInterval);
                _anima.Completed -= anima_Completed;
                _anima.Completed += anima_Completed;
                TimelineBackGround.BeginAnimation(MarginProperty, _anima);
            }));
            // Runs after Invoke returns, which happens only when the UI thread has finished the
            // fill.
            isFilled = true;
        }

        void anima_Completed(object sender, EventArgs e)
        {
            TimelineBackgoundPart tBackPart = new TimelineBackgoundPart { Width = 60.0, PartTime = { Content = _currDateTime.AddSeconds(((_index - 5) * _interval) - _intervalOffset).ToLongTimeString() } };
            TimelineBackGround.Children.Add(tBackPart);
            // Removing the leftmost 60 px block offsets the margin jump back from -60 to 0, so the
            // scroll looks continuous.
            TimelineBackGround.Children.RemoveAt(0);
            _index++;

            _anima = new ThicknessAnimation { From = new Thickness(0, 0, 0, 0), To = new Thickness(-60.0, 0, 0, 0) };
            // Every later leg moves one full block in one full interval.
            TimeSpan span = new TimeSpan(0, 0, 0, 0, (int)(1000 * _interval));
            _anima.Duration = new Duration(span);
            _anima.Completed -= anima_Completed;
            _anima.Completed += anima_Completed;
            TimelineBackGround.BeginAnimation(MarginProperty, _anima);
        }

        private void timelineTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                double playlistPos;
                double itemPos;
                int itemIndex;
                int nextIndex;
                _mPPlaylist.PlaylistPosGet(out itemIndex, out nextIndex, out itemPos, out playlistPos);
                // A playlist position of 30 s at _interval 60 gives a margin of 270 px. The item
                // strip then lines up with the background's current-time mark at 300 px.
                ItemStackPanel.Margin = new Thickness(300.0 - playlistPos * 60.0 / _interval, 0, 0, 0);
                CurrentTime.Content = DateTime.Now.ToLongTimeString();
            }
            catch (Exception) { }
        }

        public void UpdateTimeline()
        {
            // The interval is recalculated on the first call or when the playlist has exactly one
            // item; otherwise only item widths are refreshed.
            if (!isFirstCall || playlistCollection.Count == 1)
            {
                _interval = IntervalTwoHours;       //set lowest from calculated
                long[] intervals = { IntervalSecond, IntervalTwoSeconds, IntervalFiveSeconds, IntervalTenSeconds, IntervalQuarter, IntervalHalfMinute, IntervalMinute, IntervalTwoMinutes, IntervalFiveMinutes, IntervalTenMinutes, IntervalQuarterHour, IntervalHalfHour, IntervalHour, IntervalTwoHours };

                // Default play time used when the playlist is empty or the query throws.
                double playTime = 250.0;
                try
                {
                    if (playlistCollection.Count > 0)
                    {
                        playlistCollection[0].TagItem.ItemPlayTimeGet(out playTime);
                    }
                }
                catch (Exception){}
                // Aims for about eight blocks across the first item. The scan picks intervals[i+1]
                // where intervals[i] < d <= intervals[i+1]: 250 s gives 31.25, so the interval is
                // 60. Values above 7200 keep the 7200 default.
                double totalDuration = playTime / 8;
                if(totalDuration < 1.0)
                {
                    totalDuration = IntervalTwoSeconds;
                }

                for (int i = 0; i < intervals.Length - 1; i++)
                {
                    if (intervals[i] < totalDuration && totalDuration <= intervals[i + 1])
                    {
                        _interval = intervals[i + 1];
                        break;
                    }
                }

                _currDateTime = DateTime.Now;
                new Thread(FillTimelineBack) { Name = "FillTimelineBack", Priority = ThreadPriority.BelowNormal }.Start();
            }
            isFirstCall = true;
            // Item widths are refreshed on every call, even when the interval did not change.
            new Thread(DoThreadUpdate) { Name = "UpdateCollectionTimeline", Priority = ThreadPriority.BelowNormal }.Start();
        }

        /// <summary>
        /// Uses the same selection as UpdateTimeline, but for the given item with no fallback play
        /// time. It only sets _interval and neither redraws nor catches errors from
        /// ItemPlayTimeGet.
        /// </summary>
        public void CalculateInterval(MItem item)
        {
            _interval = IntervalTwoHours;       //set lowest from calculated
            long[] intervals = { IntervalSecond, IntervalTwoSeconds, IntervalFiveSeconds, IntervalTenSeconds, IntervalQuarter, IntervalHalfMinute, IntervalMinute, IntervalTwoMinutes, IntervalFiveMinutes, IntervalTenMinutes, IntervalQuarterHour, IntervalHalfHour, IntervalHour, IntervalTwoHours };

            double playTime;
            item.ItemPlayTimeGet(out playTime);
            double totalDuration = playTime / 8;
            if (totalDuration < 1.0)
            {
                totalDuration = IntervalTwoSeconds;
            }

            for (int i = 0; i < intervals.Length - 1; i++)
            {
                if (intervals[i] < totalDuration && totalDuration <= intervals[i + 1])
                {
                    _interval = intervals[i + 1];
                    break;
                }
            }
        }

        public double GetInterval()
        {
            return _interval;
        }

        private void DoThreadUpdate()
        {
            // Widths are changed on the UI thread because this runs on a worker thread.
            ItemStackPanel.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (timelineCollection == null)
                    return;
                foreach (var item in timelineCollection)
                {
                    item.UpdateWidth(_interval);
                }
            }));
        }

        public void StopTimeline()
        {
            // The null check lets StopTimeline run before SetControlledObject has created the
            // timer.
            _timelineTimer?.Stop();
            TimelineBackGround.Children.Clear();
            // Detaching the handler stops a finished animation from adding blocks and starting the
            // next leg.
            if(_anima != null)
                _anima.Completed -= anima_Completed;
        }

        public void AddNewBlocks()
        {
            if (!isFilled)
                return;
            // Counts whole blocks still missing across the width. With 12 blocks and Width 900,
            // max is 3, so five blocks are added, continuing the labels from _index.
            int max = (int)((-TimelineBackGround.Children.Count * 60 + Width) / 60.0);
            for (int i = 0; i <= max + 1; i++)  
            {
                TimelineBackgoundPart tBackPart = new TimelineBackgoundPart { Width = 60.0, PartTime = { Content = _currDateTime.AddSeconds(((_index - 5) * _interval) - _intervalOffset).ToLongTimeString() } };
                TimelineBackGround.Children.Add(tBackPart);
                _index++;
            }
        }

        /// <summary>
        /// A positive sign moves to a longer interval (fewer seconds shown per pixel), a negative
        /// sign to a shorter one. Steps past either end of the ladder are ignored.
        /// </summary>
        public void ScaleTimeline(int sign)
        {
            long[] intervals = { IntervalSecond, IntervalTwoSeconds, IntervalFiveSeconds, IntervalTenSeconds, IntervalQuarter, IntervalHalfMinute, IntervalMinute, IntervalTwoMinutes, IntervalFiveMinutes, IntervalTenMinutes, IntervalQuarterHour, IntervalHalfHour, IntervalHour, IntervalTwoHours };
            scaleFactor = Array.IndexOf(intervals, (long)_interval);
            if (scaleFactor + sign >= intervals.Length || scaleFactor + sign < 0)
                return;
            scaleFactor += sign;
            _interval = intervals[scaleFactor];
            _currDateTime = DateTime.Now;
            new Thread(FillTimelineBack) { Name = "FillTimelineBack", Priority = ThreadPriority.BelowNormal }.Start();
            new Thread(DoThreadUpdate) { Name = "UpdateTimelinePlaylistCollection", Priority = ThreadPriority.BelowNormal }.Start();
        }

    }
}
