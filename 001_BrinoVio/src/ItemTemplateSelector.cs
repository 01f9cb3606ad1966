/*
 * Picks a row template by item type: inside a ContentPresenter, ComboBoxItemAttributes gets
 * "ComboBoxItemTemplate" and TextBoxItem gets "TextBoxItemTemplate", both found through the
 * presenter's resources; anything else goes to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrinoVio
{
    /// <summary>
    /// Handle the use of multiple templates for controls used as DataContext binding 
    /// </summary>
    public class ItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item,DependencyObject container)
        {
            ContentPresenter cp = container as ContentPresenter;
            if (cp != null)
            {
                if (item is ComboBoxItemAttributes)
                {
                    return (DataTemplate) cp.FindResource("ComboBoxItemTemplate");
                }
                if (item is TextBoxItem)
                {
                    return (DataTemplate)cp.FindResource("TextBoxItemTemplate");
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
