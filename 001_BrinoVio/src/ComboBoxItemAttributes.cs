/*
 * Describes one named entry with a tooltip, a list of choices and a new-entry flag. Its current
 * value is not kept locally but read from and written to the shared AttributesWindow.MyAttributes
 * store under the entry's name.
 */
namespace BrinoVio
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MessageBox = System.Windows.MessageBox;

    using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;

    /// <summary>
    /// Class for ComboBox item attributes in rounded control menu.
    /// </summary>
    public class ComboBoxItemAttributes : BaseItem
    {
        private string _value;

        public ComboBoxItemAttributes(string name, IEnumerable<string> values, string ttip, bool isNew)
            : base(name)
        {
            this.ToolTip = ttip;
            this.Values = values;
            this.IsNew = isNew;
        }

        public IEnumerable<string> Values { get; private set; }

        public bool IsNew { get; set; }

        public string ToolTip { get; set; }

        public string Value
        {
        get { 
            // Each read resets the field to empty and fetches again. Any exception from the store
            // is swallowed, so the result is empty unless the store wrote the field before
            // failing.
            this._value = "";
            try
                {
                    AttributesWindow.MyAttributes.AttributesStringGet(
                        this.Name, 
                        out this._value);
                }
                catch (Exception)
                {
                }

                return this._value.Trim();
        }
            set
            {
                // The field keeps the untrimmed text, while the store receives the trimmed form
                // and the getter returns it.
                this._value = value;


                AttributesWindow.MyAttributes.AttributesStringSet(
                    this.Name,
                    this._value.Trim());
            }
        }
    }
}
