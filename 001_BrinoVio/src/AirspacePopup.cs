/*
 * Keeps a popup placed over its parent window and sets its z-order through the Win32 SetWindowPos
 * call. Setting ParentWindow moves the event subscriptions from the old window to the new one.
 * After that, moving or resizing the parent re-places the popup and minimizing hides its child.
 * Activating the parent raises the popup to topmost, and deactivating it falls back to IsTopmost.
 * IsTopmost is applied when it changes and again each time the popup opens, because before then
 * the popup has no window handle and the call does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace BrinoVio
{
    /// <summary>
    /// A popup laid over a WinForms-hosted preview (which WPF content can't cover): it follows its parent window
    /// when that moves or resizes, hides with it when minimized, and stays above other windows only when IsTopmost.
    /// </summary>
    public class AirspacePopup : Popup
    {
        /// <summary>
        /// A change is applied at once; if the popup has no window yet, the value takes effect at
        /// the next Opened.
        /// </summary>
        public static readonly DependencyProperty IsTopmostProperty = DependencyProperty.Register(
            "IsTopmost", typeof(bool), typeof(AirspacePopup),
            new FrameworkPropertyMetadata(false, (d, e) => ((AirspacePopup)d).SetTopmostState((bool)e.NewValue)));

        /// <summary>
        /// The callback receives both the old and the new window, so the old window stops driving
        /// this popup when the parent is replaced.
        /// </summary>
        public static readonly DependencyProperty ParentWindowProperty = DependencyProperty.Register(
            "ParentWindow", typeof(Window), typeof(AirspacePopup),
            new FrameworkPropertyMetadata(null, (d, e) => ((AirspacePopup)d).OnParentWindowChanged((Window)e.OldValue, (Window)e.NewValue)));

        /// <summary>
        /// SetWindowPos insert-after handles: -1 puts the window in the topmost band, and -2 puts
        /// it just below all topmost windows.
        /// </summary>
        private static readonly IntPtr HwndTopmost = new IntPtr(-1);
        private static readonly IntPtr HwndNotTopmost = new IntPtr(-2);
        /// <summary>
        /// Together these flags leave size, position and activation as they are and skip the
        /// owner's z-order and WM_WINDOWPOSCHANGING, so only the topmost state changes.
        /// </summary>
        private const uint SwpNoSize = 0x0001;
        private const uint SwpNoMove = 0x0002;
        private const uint SwpNoActivate = 0x0010;
        private const uint SwpNoOwnerZOrder = 0x0200;
        private const uint SwpNoSendChanging = 0x0400;

        public AirspacePopup()
        {
            // The popup's window handle exists only once it is open, so any topmost state set
            // earlier is applied here.
            Opened += (s, e) => SetTopmostState(IsTopmost);
        }

        public bool IsTopmost
        {
            get { return (bool)GetValue(IsTopmostProperty); }
            set { SetValue(IsTopmostProperty, value); }
        }

        public Window ParentWindow
        {
            get { return (Window)GetValue(ParentWindowProperty); }
            set { SetValue(ParentWindowProperty, value); }
        }

        private void OnParentWindowChanged(Window oldWindow, Window newWindow)
        {
            if (oldWindow != null)
            {
                oldWindow.LocationChanged -= ParentWindow_LocationChanged;
                oldWindow.SizeChanged -= ParentWindow_SizeChanged;
                oldWindow.StateChanged -= ParentWindow_StateChanged;
                oldWindow.Activated -= ParentWindow_Activated;
                oldWindow.Deactivated -= ParentWindow_Deactivated;
            }
            if (newWindow != null)
            {
                newWindow.LocationChanged += ParentWindow_LocationChanged;
                newWindow.SizeChanged += ParentWindow_SizeChanged;
                newWindow.StateChanged += ParentWindow_StateChanged;
                newWindow.Activated += ParentWindow_Activated;
                newWindow.Deactivated += ParentWindow_Deactivated;
            }
        }

        private void ParentWindow_LocationChanged(object sender, EventArgs e)
        {
            UpdatePosition();
        }

        private void ParentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePosition();
        }

        private void ParentWindow_StateChanged(object sender, EventArgs e)
        {
            // Hiding the child rather than closing the popup keeps IsOpen true, so a restore needs
            // only visibility and a re-place.
            if (ParentWindow.WindowState == WindowState.Minimized)
            {
                Child.Visibility = Visibility.Hidden;
            }
            else
            {
                Child.Visibility = Visibility.Visible;
                UpdatePosition();
            }
        }

        private void ParentWindow_Activated(object sender, EventArgs e)
        {
            // While the parent is active, the popup is topmost whatever IsTopmost says.
            SetTopmostState(true);
        }

        private void ParentWindow_Deactivated(object sender, EventArgs e)
        {
            SetTopmostState(IsTopmost);
        }

        /// <summary>
        /// A popup places itself only when its offsets change, so nudge one to follow the placement target.
        /// </summary>
        private void UpdatePosition()
        {
            // A closed popup has nothing to move.
            if (!IsOpen)
                return;
            double offset = HorizontalOffset;
            // Setting a dependency property to its current value raises no change, so the offset
            // is moved by one and back to force the popup to place itself again.
            HorizontalOffset = offset + 1;
            HorizontalOffset = offset;
        }

        private void SetTopmostState(bool isTop)
        {
            // The popup's content lives in its own HwndSource; null means the popup has not been
            // shown yet.
            var source = PresentationSource.FromVisual(Child) as HwndSource;
            if (source == null)
                return;
            SetWindowPos(source.Handle, isTop ? HwndTopmost : HwndNotTopmost, 0, 0, 0, 0,
                SwpNoMove | SwpNoSize | SwpNoActivate | SwpNoOwnerZOrder | SwpNoSendChanging);
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    }
}
