/*
 * Shows one template as a name label and an editable content box; elsewhere the template is held
 * as a single string of name, MainSettings.Splitter and content. FillItem splits such a string and
 * ReturnTemplate joins it back. Edits typed in the box or made through the modal EditTemplateMenu
 * raise the bubbling ChangeItem event, and RemoveTemplate raises RemoveItem, so a parent can
 * handle both for all of its items.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrinoVio
{
    public partial class TemplateItem : UserControl
    {
        /// <summary>
        /// Both events bubble, and their args are created with the inner sender as source.
        /// </summary>
        public static readonly RoutedEvent RemoveItemEvent = EventManager.RegisterRoutedEvent("RemoveItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TemplateItem));

        public event RoutedEventHandler RemoveItem
        {
            add { AddHandler(RemoveItemEvent, value); }
            remove { RemoveHandler(RemoveItemEvent, value); }
        }

        public static readonly RoutedEvent ChangedEvent = EventManager.RegisterRoutedEvent("ChangeItem", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TemplateItem));

        public event RoutedEventHandler ChangeItem
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        public TemplateItem()
        {
            InitializeComponent();
        }

        public string ReturnTemplate()
        {
            // This is the inverse of FillItem, and the string round-trips unless the name itself
            // contains Splitter.
            return TemplateNameLabel.Content + MainWindow.MainSettings.Splitter + TemplateContent.Text;
        }

        public class PlaylistItemEventArgs : RoutedEventArgs
        {
            public PlaylistItemEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
        }

        public void FillItem(string template)
        {
            // The handler is detached while filling, so loading text does not raise ChangeItem.
            // The split is at the first Splitter, so the content may contain it; a string without
            // Splitter makes Substring throw. If Splitter were "::", "Intro::a::b" would give the
            // name "Intro" and the content "a::b".
            TemplateContent.TextChanged -= TemplateContent_TextChanged;
            TemplateNameLabel.Content = template.Substring(0, template.IndexOf(MainWindow.MainSettings.Splitter, StringComparison.Ordinal));
            TemplateContent.Text = template.Substring(template.IndexOf(MainWindow.MainSettings.Splitter, StringComparison.Ordinal) + MainWindow.MainSettings.Splitter.Length);
            TemplateContent.TextChanged += TemplateContent_TextChanged;
        }

        private void TemplateContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            RaiseEvent(new PlaylistItemEventArgs(ChangedEvent, sender));
        }

        private void RemoveTemplate(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new PlaylistItemEventArgs(RemoveItemEvent, sender));
        }


        private void EditTemplate(object sender, RoutedEventArgs e)
        {
            var editWindow = new EditTemplateMenu { Title = TemplateNameLabel.Content.ToString() + Properties.Resources.TemplateEditorTitle };
            editWindow.SetControlledObject(TemplateContent.Text);
            editWindow.Owner = Window.GetWindow(this);
            editWindow.ShowDialog();
            // Only a confirmed edit replaces the content, and that change raises ChangeItem
            // through TextChanged.
            if (editWindow.result)
            {
                TemplateContent.Text = editWindow.TemplateConfig;
            }
        }
    }
}
