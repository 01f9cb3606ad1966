/*
 * Shows a media object's preview in a maximized window that closes on a double click or a command.
 * The two-argument constructor records a start corner and sets isFullScreen, and each closing
 * handler clears it. Window_Loaded enables the preview and sends its output to PreviewPanel's
 * window handle. FillSource then starts the preview on a given source.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;

namespace BrinoVio
{
    public partial class FullScreenPreview
    {
        /// <summary>
        /// Set true only by the positioned constructor; cleared by the close handlers.
        /// </summary>
        public bool isFullScreen = false;
        private MPLATFORMLib.MPreviewClass previewObject;
        private readonly double _startPos, _startVertPos;

        public FullScreenPreview()
        {
            InitializeComponent();

            previewObject = new MPLATFORMLib.MPreviewClass();
        }

        public FullScreenPreview(double startPosition, double vertPos)
            : this()
        {
            _startPos = startPosition;
            _startVertPos = vertPos;
            isFullScreen = true;
        }

        private void FullScreenElement_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                isFullScreen = false;
                Close();
            }
        }

        public void FillSource(object source)
        {
            if (previewObject == null)
                return;

            if (source != null)
                previewObject.ObjectStart(source);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The start point is applied before maximizing, so the window maximizes on the monitor
            // containing that point.
            Left = _startPos;
            Top = _startVertPos;
            WindowState = WindowState.Maximized;
            
            if (previewObject != null)
            {
                previewObject.PreviewEnable("", 0, 1);
                // The preview draws into the native panel's window handle, passed as a 32-bit
                // integer.
                previewObject.PreviewWindowSet("", PreviewPanel.Handle.ToInt32());
            }
        }

        private void ReleaseMediaElement(object sender, EventArgs e)
        {
            // Closes whatever source the preview object is showing.
            if (previewObject != null)
                previewObject.ObjectClose();
            
            isFullScreen = false;
        }

        private void CloseThis(object sender, ExecutedRoutedEventArgs e)
        {
            isFullScreen = false;
            Close();
        }

        private void PreviewPanel_OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Clicks == 2)
            {
                isFullScreen = false;
                Close();
            }
        }
    }
}
