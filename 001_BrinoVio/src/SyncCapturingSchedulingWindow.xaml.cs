/*
 * Lets the user schedule a synchronized capture with an optional start time and an optional stop
 * time. The caller sets the public fields before showing the dialog, and on load they seed the
 * checkboxes and pickers. The ValueChanged handlers copy raw picker values back into those fields.
 * OK rolls each enabled time forward to a moment not earlier than now, then closes with
 * DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using BrinoVio.Properties;


namespace BrinoVio
{
    public partial class SyncCapturingSchedulingWindow : MetroWindow
    {
        /// <summary>
        /// These fields carry the caller's settings in and the results out. The times hold raw
        /// picker values until OK replaces the enabled ones with rolled-forward moments.
        /// </summary>
        public DateTime syncStartTime;
        public DateTime syncStopTime;
        public bool isSyncStop;
        public bool isSyncStart;
        private DateTime _dtStop, _dtStart;

        public SyncCapturingSchedulingWindow()
        {
            InitializeComponent();
        }

        private void StartAtCheckBox(object sender, RoutedEventArgs e)
        {
            // A picked value earlier than now gets one day added. For example, at 22:00 a picked
            // 06:00 on the same date becomes 06:00 the next day, while a picked 23:00 stays.
            _dtStart = DateTime.Now;
            if (StartTimePicker.Value != null)
            {
                var dtTime = (DateTime) StartTimePicker.Value;
                _dtStart = DateTime.Compare(_dtStart, dtTime) <= 0 ? dtTime : dtTime.AddDays(1);
            }

            isSyncStart = StartTimeDurCheckBox.IsChecked == true;
        }


        private void StartTimePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (StartTimePicker.Value != null) syncStartTime = (DateTime) StartTimePicker.Value;
        }

        private void StopTimeCheck(object sender, RoutedEventArgs e)
        {
            if (StopTimeDurCheckBox.IsChecked == true)
            {
                // The stop baseline is the later of now and the scheduled start, so a stop earlier
                // than the start rolls into the next day. For example, with the start at 23:00, a
                // picked stop of 22:30 that day becomes 22:30 the following day.
                _dtStop = DateTime.Now;
                if (StartTimeDurCheckBox.IsChecked == true && DateTime.Compare(_dtStop, _dtStart) <= 0) _dtStop = _dtStart;
                if (StopTimePicker.Value != null)
                {
                    var dtTime = (DateTime) StopTimePicker.Value;
                    _dtStop = DateTime.Compare(_dtStop, dtTime) <= 0 ? dtTime : dtTime.AddDays(1);
                }
            }

            isSyncStop = StopTimeDurCheckBox.IsChecked == true;
        }

        private void StopTimePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (StopTimePicker.Value != null) syncStopTime = (DateTime) StopTimePicker.Value;
        }

        private void SyncCapturingSchedulingWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This offsets the dialog from its owner. Any exception here, such as when no
                // Owner is set, is swallowed and leaves the default position.
                Left = Owner.Left + 45;
                Top = Owner.Top + 60;
            }
            catch (Exception)
            {
            }

            StopTimeDurCheckBox.IsChecked = isSyncStop;
            StartTimeDurCheckBox.IsChecked = isSyncStart;
            try
            {
                // A saved time whose year is more than one year before the current one, such as an
                // unset default DateTime (year 1), is replaced by now.
                StopTimePicker.Value = syncStopTime.Year < DateTime.Now.Year - 1 ? DateTime.Now : syncStopTime;
            }
            catch (Exception)
            {
            }

            try
            {
                StartTimePicker.Value = syncStartTime.Year < DateTime.Now.Year - 1 ? DateTime.Now : syncStartTime;
            }
            catch (Exception)
            {
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Order matters here: StopTimeCheck compares against the _dtStart that StartAtCheckBox
            // has just computed.
            StartAtCheckBox(sender, e);
            StopTimeCheck(sender, e);
            // A disabled time keeps the raw picker value written by its ValueChanged handler.
            if (isSyncStart) syncStartTime = _dtStart;
            if (isSyncStop) syncStopTime = _dtStop;
            DialogResult = true;
        }
    }
}
