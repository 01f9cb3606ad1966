using BrinoVio.Logic;

namespace BrinoVio
{
    /// <summary>
    /// Base of the attribute editor rows (TextBoxItem, ComboBoxItemAttributes): the attribute name.
    /// </summary>
    public class BaseItem : IBaseItem
    {
        public BaseItem(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Set only by the constructor, so the name is fixed for the life of the row.
        /// </summary>
        public string Name { get; private set; }
    }
}
