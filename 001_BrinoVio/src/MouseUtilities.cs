using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace BrinoVio
{
    /// <summary>
    /// Mouse position read from the system cursor, so it is right during drag and drop too
    /// (Mouse.GetPosition is not updated while a drag is in progress).
    /// </summary>
    public static class MouseUtilities
    {
        /// <summary>
        /// Sequential layout with two ints matches the native POINT that GetCursorPos fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(ref Win32Point pt);

        /// <summary>Returns the mouse cursor position relative to the given visual.</summary>
        public static Point GetMousePosition(Visual relativeTo)
        {
            var mouse = new Win32Point();
            GetCursorPos(ref mouse);
            // Screen pixels become the visual's own units; relativeTo must be shown in a window,
            // or WPF throws.
            return relativeTo.PointFromScreen(new Point(mouse.X, mouse.Y));
        }
    }
}
