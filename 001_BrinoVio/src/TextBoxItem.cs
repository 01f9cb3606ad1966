/*
 * Holds a named attribute value with a tooltip. Setting Value stores it and, while IsNew is true,
 * also sends the trimmed value to AttributesWindow.MyAttributes under Name. The setter then sets
 * IsNew to true, so only the first assignment on an item created with isNew false skips that call.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrinoVio
{
    public class TextBoxItem : BaseItem
    {
        private string _value;

        public TextBoxItem(string name, string value, string ttip, bool isNew)
            : base(name)
        {
            IsNew = isNew;
            Value = value;
            ToolTip = ttip;
        }

        public bool IsNew { get; set; }

        public string ToolTip { get; set; }

        public string Value
        {
            get { return _value; }
            set
            {
                if (!IsNew)
                {
                    _value = value;
                }
                else
                {
                    _value = value;
                    AttributesWindow.MyAttributes.AttributesStringSet(Name, _value.Trim());
                }
                IsNew = true;
            }
        }

    }
}
