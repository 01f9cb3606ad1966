using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace BrinoVio
{
    /// <summary>
    /// The program's message box: shows the message in the ErrorMessage window and returns the answer.
    /// OK-only messages, OK/Cancel questions, and Yes/No/Cancel questions (Yes answers OK) for closing prompts.
    /// </summary>
    public static class CustomMessage
    {
        /// <summary>
        /// Plain notices: OK button only, no caption.
        /// </summary>
        public static MessageBoxResult Display(string message)
        {
            return Show(message, null, null, false, false, false, null);
        }

        public static MessageBoxResult Display(string message, Window owner)
        {
            return Show(message, null, null, false, false, false, owner);
        }

        public static MessageBoxResult Display(string message, bool topmost)
        {
            return Show(message, null, null, false, false, topmost, null);
        }

        public static MessageBoxResult Display(string message, bool topmost, bool showInTaskbar)
        {
            return Show(message, null, null, false, false, topmost, null, showInTaskbar);
        }

        public static MessageBoxResult Display(string message, bool topmost, Window owner)
        {
            return Show(message, null, null, false, false, topmost, owner);
        }

        /// <summary>Asks with Yes, No and Cancel: Yes gives OK, No gives No, Cancel or closing gives Cancel.</summary>
        public static MessageBoxResult Display(string message, string caption, Window owner)
        {
            return Show(message, caption, null, true, true, false, owner);
        }

        /// <summary>Asks with OK and Cancel.</summary>
        public static MessageBoxResult Display(string message, string caption, bool topmost, bool showInTaskbar)
        {
            return Show(message, caption, null, true, false, topmost, null, showInTaskbar);
        }

        /// <summary>Asks with OK and Cancel; the given check box ("don't notify me again") is shown under the message.</summary>
        public static MessageBoxResult Display(string message, string caption, CheckBox checkBox, Window owner)
        {
            return Show(message, caption, checkBox, true, false, false, owner);
        }

        public static MessageBoxResult Display(string message, string caption, CheckBox checkBox, bool topmost, Window owner)
        {
            return Show(message, caption, checkBox, true, false, topmost, owner);
        }

        /// <summary>Asks with OK and Cancel.</summary>
        public static MessageBoxResult AskQuestion(string message, string caption, Window owner)
        {
            return Show(message, caption, null, true, false, false, owner);
        }

        /// <summary>
        /// withNo shows the No button and relabels OK as Yes; withCancel shows Cancel. The answer
        /// is whatever ErrorMessage stored in Result when it closed.
        /// </summary>
        private static MessageBoxResult Show(string message, string caption, CheckBox checkBox, bool withCancel,
            bool withNo, bool topmost, Window owner, bool showInTaskbar = false)
        {
            var window = new ErrorMessage
            {
                MessageBlock = { Text = message },
                Topmost = topmost,
                ShowInTaskbar = showInTaskbar
            };
            if (!string.IsNullOrEmpty(caption))
            {
                window.Title = caption;
            }
            // A window can own others only once it has been shown (the main window calls during its own loading).
            if (owner != null && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
            {
                window.Owner = owner;
            }
            else
            {
                // Without a shown owner the dialog has no window to centre on, so it is centred on
                // the screen.
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            window.OkButton.Content = withNo ? Properties.Resources.Yes : Properties.Resources.OK;
            window.NoButton.Content = Properties.Resources.No;
            window.CancelButton.Content = Properties.Resources.Cancel;
            window.NoButton.Visibility = withNo ? Visibility.Visible : Visibility.Collapsed;
            window.CancelButton.Visibility = withCancel ? Visibility.Visible : Visibility.Collapsed;

            // The caller's check box is placed inside the dialog, so it must not already be the
            // child of another element, which WPF rejects. Its text is always replaced with the
            // NotAgain resource.
            if (checkBox != null)
            {
                checkBox.Content = Properties.Resources.NotAgain;
                window.CheckBoxHost.Content = checkBox;
            }

            // Blocks until the dialog closes; Result is read afterwards.
            window.ShowDialog();
            return window.Result;
        }
    }
}
