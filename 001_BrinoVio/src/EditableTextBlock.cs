/*
 * Switches one control between a TextBlock and a TextBox as its Content. Text reaches the block
 * through its change callback and binds two-way by default. Entering edit mode copies Text into
 * the box and focuses it. Leaving edit mode, by Enter or by setting IsInEditMode to false, copies
 * the box back into Text. Every exit from edit mode therefore keeps what was typed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace BrinoVio
{
    /// <summary>
    /// A text block that turns into a text box while IsInEditMode (the tab name in a tab header).
    /// Enter, or the owner setting IsInEditMode back to false, keeps the typed text in Text.
    /// </summary>
    public class EditableTextBlock : UserControl
    {
        /// <summary>
        /// Binding two-way by default means a binding on Text receives the committed edit without
        /// setting Mode.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(EditableTextBlock),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register(
            "IsInEditMode", typeof(bool), typeof(EditableTextBlock),
            new FrameworkPropertyMetadata(false, OnIsInEditModeChanged));

        private readonly TextBlock _textBlock;
        private readonly TextBox _textBox;

        public EditableTextBlock()
        {
            _textBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            _textBox = new TextBox { MinWidth = 40 };
            _textBox.KeyDown += TextBox_KeyDown;
            Content = _textBlock;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EditableTextBlock)d)._textBlock.Text = (string)e.NewValue;
        }

        private static void OnIsInEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var block = (EditableTextBlock)d;
            if ((bool)e.NewValue)
            {
                block._textBox.Text = block.Text;
                block.Content = block._textBox;
                // Focus and select-all are posted at input priority, so they run after the box has
                // become the content and been laid out.
                block.Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() =>
                {
                    block._textBox.Focus();
                    block._textBox.SelectAll();
                }));
            }
            else
            {
                // Writing Text also updates the block through OnTextChanged before the block is
                // shown again.
                block.Text = block._textBox.Text;
                block.Content = block._textBlock;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                IsInEditMode = false;
                // Marking Enter handled stops it from reaching parent controls.
                e.Handled = true;
            }
        }
    }
}
