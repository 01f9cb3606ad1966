using BrinoVio.Logic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;



namespace BrinoVio
{
    /// <summary>
    /// Builds one editor item for each distinct attribute name in AttributesWindow.MyAttributes, in
    /// the order first met.
    /// </summary>
    public class MainViewModel
    {
        #region Constructor

        public MainViewModel()
        {
            List<string> lstGroups = new List<string>();

            var attributes = AttributesWindow.MyAttributes;
            
            //Получение числа атрибутов.
            int count;
            attributes.AttributesInfoGetCount(out count);

            //Масив для названий групп. 
            //Проходим в цикле по данным атрибутов.
            for (int i = 0; i < count; i++)
            {
                //Получение имен группы атрибутов
                string group;
                attributes.AttributesInfoGetByIndex(i, out group);
                // A name can occur at several indexes. The list keeps each name once, in the order
                // it was first met.
                if (!lstGroups.Contains(group))
                {
                    lstGroups.Add(group);
                }
            }

            Items = new ObservableCollection<IBaseItem>();

            //Проходим циклом по группе, получая значения параметров для этой группы
            //и начинаем создавать коллекции для ItemsRepeater
            foreach (var group in lstGroups)
            {
                //Получение значения атрибута
                string groupValue;
                // This reuses count as an out value. Zero means the attribute has no value set,
                // which is handled below.
                attributes.AttributesHave(group, out count, out groupValue);

                //Получение описания атрибута
                string help;
                attributes.AttributesInfoGet(group, MPLATFORMLib.eMInfoType.eMIT_Help, out help);

                //Получение тип атрибута
                string attributeType;
                attributes.AttributesInfoGet(group, MPLATFORMLib.eMInfoType.eMIT_Type, out attributeType);

                //Получение значения атрибута по умолчанию
                string defaultValue;
                attributes.AttributesInfoGet(group, MPLATFORMLib.eMInfoType.eMIT_Default, out defaultValue);

                //Получение списка допустимых значений атрибута
                string options;
                attributes.AttributesInfoGet(group, MPLATFORMLib.eMInfoType.eMIT_Values, out options);

                //Если значение атрибута не задано, берем значение по умолчанию
                if (count == 0)
                    groupValue = defaultValue;

                //Проверяем является ли атрибут комбабоксом.
                //Если элемент является Комбабоксом, то заполняем его элементами.
                if (attributeType == "option" || attributeType == "option_fixed")
                {
                    string[] arr;

                    //Получение массива значений из типа option, разделенных вертикальной чертой или запятой.
                    if (!string.IsNullOrEmpty(options))
                    {
                        // A pipe takes precedence over commas: "a|b,c" gives ["a", "b,c"], while
                        // "a, b" gives ["a", "b"].
                        if (options.Contains("|"))
                        {
                            string[] splitByPipe = options.Split('|');
                            arr = splitByPipe.Select(value => value.Trim()).ToArray();
                        }
                        else
                        {
                            string[] splitByComma = options.Split(',');
                            arr = splitByComma.Select(value => value.Trim()).ToArray();
                        }

                        // A list with one value or none adds no item for this attribute at all;
                        // for example, "a" is skipped.
                        if (arr.Length <= 1)
                        {
                            continue;
                        }
                            
                        // The combo box receives only the choices. The current value is not passed
                        // to it.
                        Items.Add(new ComboBoxItemAttributes(group, arr, help, false));
                    }
                    else
                    {
                        // An option type with no listed values falls back to a text box holding
                        // the current value.
                        Items.Add(new TextBoxItem(group, groupValue, help, false));
                    }


                    continue;
                }
                
                //Добавляем элемент на вкладку
                if (attributeType == "bool")
                {
                    //Значения для логического типа.
                    var arr = "true|false".Split('|');
                    // A bool attribute always gets the fixed choices true and false, whatever its
                    // current value.
                    Items.Add(new ComboBoxItemAttributes(group, arr, help, false));
                }
                else
                {
                    Items.Add(new TextBoxItem(group, groupValue, help, false));
                }
                            
            }
        }
        #endregion

        #region Properties
        public ObservableCollection<IBaseItem> Items { get; private set; }
        #endregion
    }
}
