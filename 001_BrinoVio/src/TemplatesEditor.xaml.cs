/*
 * Lets the user edit the saved list of template strings. The constructor wraps each non-empty
 * entry of MainWindow.MainSettings.Templates in a TemplateItem, subscribes to its remove and
 * change events, and binds the list to TemplateListView. Either event marks the list as changed.
 * OK writes every item's ReturnTemplate result back to the settings and saves. On closing with
 * unsaved changes the user is asked: OK applies, Cancel keeps the window open, and any other
 * answer closes without saving.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;

#endregion

namespace BrinoVio
{
   public partial class TemplatesEditor
   {
      private List<TemplateItem> sourceList = new List<TemplateItem>();
      private bool _isChanged;

      /// <summary>
      /// Set only by ApplyChanges, so after the window closes a caller can tell whether the
      /// settings were rewritten.
      /// </summary>
      public bool IsApplied;

       public TemplatesEditor()
        {
            InitializeComponent();
            // Null or empty entries are skipped, so saving drops blank templates from the
            // settings.
            foreach (var item in MainWindow.MainSettings.Templates.Where(template => !String.IsNullOrEmpty(template)))
            {
                TemplateItem tItem = new TemplateItem();
                tItem.RemoveItem += item_RemoveItem;
                tItem.ChangeItem += item_ChangeItem;
                tItem.FillItem(item);
                sourceList.Add(tItem);
            }
            TemplateListView.ItemsSource = sourceList;
        }

       void item_ChangeItem(object sender, RoutedEventArgs e)
       {
           _isChanged = true;
       }

        private void item_RemoveItem(object sender, RoutedEventArgs e)
        {
            TemplateItem item = (TemplateItem)sender;
            sourceList.Remove(item);
            _isChanged = true;
            // A plain List raises no change notifications, so the source is detached and
            // reattached to make the view rebuild without the removed item.
            TemplateListView.ItemsSource = null;
            TemplateListView.ItemsSource = sourceList;
            TemplateListView.UpdateLayout();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
            // Cleared before Close so the Closing handler does not ask again about changes just
            // applied.
            _isChanged = false;
            Close();
        }

        private void ApplyChanges()
        {
            List<string> templateCollection = new List<string>();
            foreach (var item in sourceList)
            {
                templateCollection.Add(item.ReturnTemplate());
            }
            // Replaces the whole collection, in the current display order.
            MainWindow.MainSettings.Templates = templateCollection;
            MainWindow.MainSettings.Save();
            IsApplied = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // Clearing the flag first makes Close discard edits without the save prompt.
            _isChanged = false;
            Close();
        }

        private void TemplatesEditor_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_isChanged)
            {
                var response = CustomMessage.Display(Properties.Resources.SaveChanges, Properties.Resources.RUSure, GetWindow(this));
                if (response == MessageBoxResult.OK)
                {
                    ApplyChanges();
                    return;
                }
                if (response == MessageBoxResult.Cancel)
                {
                    // Setting Cancel keeps the editor open with the edits intact.
                    e.Cancel = true;
                }
            }
        }

    }
}
