/*
 * Shared static helpers for the WPF app: visual-tree ancestor lookup, an in-place sort for
 * ObservableCollection, string truncation, month-name parsing, data folders named after the entry
 * assembly's GuidAttribute, and option lists of ComboBoxItem entries whose Content is display text
 * and whose Tag is a literal value string. FillLists fills the seven public static lists, and each
 * call appends to them, so it must run once before the lists are bound or they hold duplicates.
 * GetCountriesList instead parses the embedded text table on every call and returns fresh items.
 * Reading any data-folder property creates the directory as a side effect through CheckDir.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CGEditor;
using BrinoVio.Properties;

namespace BrinoVio
{
    static class StaticClass
    {

        /// <summary>
        /// Shared reference to the CGEditor main window; this file only declares it and never
        /// assigns it, so it stays null until some caller sets it.
        /// </summary>
        public static CGEditor.MainWindow CgWindow;
        /// <summary>
        /// Extension method that walks up the visual tree and returns the nearest ancestor of type
        /// T, or null. The start object itself is never tested, so a T passed in is not returned;
        /// FindVisualParent differs on this point.
        /// </summary>
        public static T FindParent<T>(this DependencyObject dependencyObject) where T : DependencyObject
        {
            // VisualTreeHelper.GetParent throws for null and for objects that are neither Visual
            // nor Visual3D, such as a Run inside a TextBlock; the empty catch turns those cases
            // into a null result instead of an exception.
            try
            {
                // Each step asks for the visual parent of the previous one, so the loop ends at
                // the root, where GetParent yields null, or when a T is found.
                for (DependencyObject parent = GetParent(dependencyObject); parent != null; parent = GetParent(parent))
                {
                    T result = parent as T;
                    if (result != null) return result;
                }
            }
            catch (Exception)
            {

            }


            // Reached when no ancestor is a T, or when GetParent threw at any level; both give the
            // same null result.
            return null;
        }

        /// <summary>
        /// Single point where FindParent reads the parent, so a change to logical-tree lookup would
        /// only touch this line.
        /// </summary>
        private static DependencyObject GetParent(DependencyObject dependencyObject)
        {
            return VisualTreeHelper.GetParent(dependencyObject);
        }

        /// <summary>
        /// Returns the element itself if it is already a T, otherwise the nearest UIElement
        /// ancestor of type T, or null. A null element returns null at once without an exception.
        /// </summary>
        public static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                // The cast to UIElement ends the walk at the first parent that is a Visual but not
                // a UIElement, so an ancestor T above such a parent is not reached; FindParent
                // keeps walking past these.
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }

        /// <summary>
        /// Adapts a Comparison delegate to the IComparer that OrderBy and OrderByDescending
        /// require. Inside StaticClass this nested name hides
        /// System.Collections.Generic.Comparer&lt;T&gt;.
        /// </summary>
        private class Comparer<T> : IComparer<T>
        {
            private readonly Comparison<T> comparison;

            public Comparer(Comparison<T> comparison)
            {
                this.comparison = comparison;
            }

            /// <summary>
            /// Returns the delegate's result unchanged: negative when x sorts first, zero when
            /// equal, positive when y sorts first.
            /// </summary>
            public int Compare(T x, T y)
            {
                return comparison(x, y);
            }
        }



        /// <summary>
        /// Shortens text to maxChars characters and appends an ellipsis, so the result can be three
        /// characters longer than maxChars.
        /// </summary>
        public static string Truncate(string value, int maxChars)
        {
            // Example: Truncate("abcdef", 4) gives "abcd...", and Truncate("abcd", 4) returns
            // "abcd" unchanged. A null value throws, and a negative maxChars makes Substring throw
            // ArgumentOutOfRangeException.
            return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
        }

        /// <summary>
        /// Builds a new list on each call: one placeholder item with no Tag, then one item per
        /// table row, with the row's id text as Tag and the trimmed name as Content.
        /// </summary>
        public static List<ComboBoxItem> GetCountriesList()
        {
            List<ComboBoxItem> result = new List<ComboBoxItem>();

            // The placeholder is at index 0 and its Tag stays null, so a caller can tell "nothing
            // chosen" from a country by a null Tag.
            ComboBoxItem emptyItem = new ComboBoxItem { Content = "<Select a Country>" };
            result.Add(emptyItem);
            // The alternation tries "\r\n" first, so a Windows line break counts as one separator;
            // splitting on "\r" and "\n" separately would add empty entries and shift every row
            // index below.
            string[] lines = Regex.Split(countryCodes, "\r\n|\r|\n");
            // Index 3 skips the top border, the header and the border under it. Count - 2 drops
            // the bottom border and the empty string after the final line break. With the current
            // table, rows 3 through Count - 3 are exactly the country rows.
            for (int i = 3; i < lines.Count() - 2; i++)
            {
                // A row such as "|    1 | Afghanistan   |" splits into "", "    1 ", " Afghanistan
                // " and "", so parts[1] is the id and parts[2] the name. Any line in the data
                // range with fewer than two '|' throws IndexOutOfRangeException.
                var parts = lines[i].Split('|');
                var val = parts[1].Trim();
                var des = parts[2].Trim();
                var item = new ComboBoxItem { Tag = val, Content = des };
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Source text for GetCountriesList in a fixed-width table layout. The ids are not
        /// contiguous (58 is followed by 60, and the last row is 1243), so code must not treat a
        /// row's position as its id. New rows must stay between the header border and the bottom
        /// border, and the text must keep ending with a line break after the bottom border, because
        /// the parser skips those lines by position alone.
        /// </summary>
        private static string countryCodes =
            @"+------+--------------------------------------+
| id   | name                                 |
+------+--------------------------------------+
|    1 | Afghanistan                          |
|    2 | Aland Islands                        |
|    3 | Albania                              |
|    4 | Algeria                              |
|    5 | American Samoa                       |
|    6 | Andorra                              |
|    7 | Angola                               |
|    8 | Anguilla                             |
|    9 | Antarctica                           |
|   10 | Antigua and Barbuda                  |
|   11 | Argentina                            |
|   12 | Armenia                              |
|   13 | Aruba                                |
|   14 | Australia                            |
|   15 | Austria                              |
|   16 | Azerbaijan                           |
|   17 | Bahamas                              |
|   18 | Bahrain                              |
|   19 | Bangladesh                           |
|   20 | Barbados                             |
|   21 | Belarus                              |
|   22 | Belgium                              |
|   23 | Belize                               |
|   24 | Benin                                |
|   25 | Bermuda                              |
|   26 | Bhutan                               |
|   27 | Bolivia                              |
|   28 | Bosnia and Herzegovina               |
|   29 | Botswana                             |
|   30 | Bouvet Island                        |
|   31 | Brazil                               |
|   32 | British Indian Ocean Territory       |
|   33 | Brunei Darussalam                    |
|   34 | Bulgaria                             |
|   35 | Burkina Faso                         |
|   36 | Burundi                              |
|   37 | Cambodia                             |
|   38 | Cameroon                             |
|   39 | Canada                               |
|   40 | Canary Islands                       |
|   41 | Cape Verde                           |
|   42 | Cayman Islands                       |
|   43 | Central African Republic             |
|   44 | Ceuta                                |
|   45 | Chad                                 |
|   46 | Chile                                |
|   47 | China                                |
|   48 | Christmas Island                     |
|   49 | Cocos (Keeling) Islands              |
|   50 | Colombia                             |
|   51 | Comoros                              |
|   52 | Congo, Dem. Republic                 |
|   53 | Congo, Republic                      |
|   54 | Cook Islands                         |
|   55 | Costa Rica                           |
|   56 | Cote d'Ivoire                        |
|   57 | Croatia                              |
|   58 | Cyprus                               |
|   60 | Czech Republic                       |
|   61 | Denmark                              |
|   62 | Djibouti                             |
|   63 | Dominica                             |
|   64 | Dominican Republic                   |
|   65 | East-Timor                           |
|   66 | Ecuador                              |
|   67 | Egypt                                |
|   68 | El Salvador                          |
|   69 | Equatorial Guinea                    |
|   70 | Eritrea                              |
|   71 | Estonia                              |
|   72 | Ethiopia                             |
|   73 | Falkland Islands                     |
|   74 | Faroe Islands                        |
|   75 | Fiji                                 |
|   76 | Finland                              |
|   77 | France                               |
|   78 | French Guiana                        |
|   79 | French Polynesia                     |
|   80 | French Southern Territories          |
|   81 | Gabon                                |
|   82 | Gambia                               |
|   83 | Georgia                              |
|   84 | Germany                              |
|   85 | Ghana                                |
|   86 | Gibraltar                            |
|   87 | Greece                               |
|   88 | Greenland                            |
|   89 | Grenada                              |
|   90 | Guadeloupe                           |
|   91 | Guam                                 |
|   92 | Guatemala                            |
|   93 | Guernsey                             |
|   94 | Guinea                               |
|   95 | Guinea-Bissau                        |
|   96 | Guyana                               |
|   97 | Haiti                                |
|   98 | Heard Island and McDonald Islands    |
|   99 | Honduras                             |
|  100 | Hong Kong                            |
|  101 | Hungary                              |
|  102 | Iceland                              |
|  103 | India                                |
|  104 | Indonesia                            |
|  105 | Iraq                                 |
|  106 | Ireland                              |
|  107 | Isle Of Man                          |
|  108 | Israel                               |
|  109 | Italy                                |
|  110 | Jamaica                              |
|  111 | Japan                                |
|  112 | Jersey                               |
|  113 | Jordan                               |
|  114 | Kazakhstan                           |
|  115 | Kenya                                |
|  116 | Kiribati                             |
|  117 | Korea, South                         |
|  118 | Kuwait                               |
|  119 | Kyrgyzstan                           |
|  120 | Laos                                 |
|  121 | Latvia                               |
|  122 | Lebanon                              |
|  123 | Lesotho                              |
|  124 | Liberia                              |
|  125 | Liechtenstein                        |
|  126 | Lithuania                            |
|  127 | Luxembourg                           |
|  128 | Macau                                |
|  129 | Macedonia (Former Yugoslav Republic) |
|  130 | Madagascar                           |
|  131 | Malawi                               |
|  132 | Malaysia                             |
|  133 | Maldives                             |
|  134 | Mali                                 |
|  135 | Malta                                |
|  136 | Marshall Islands                     |
|  137 | Martinique                           |
|  138 | Mauritania                           |
|  139 | Mauritius                            |
|  140 | Mayotte                              |
|  141 | Melilla                              |
|  142 | Mexico                               |
|  143 | Micronesia                           |
|  144 | Moldova                              |
|  145 | Monaco                               |
|  146 | Mongolia                             |
|  147 | Montenegro                           |
|  148 | Montserrat                           |
|  149 | Morocco                              |
|  150 | Mozambique                           |
|  151 | Myanmar                              |
|  152 | Namibia                              |
|  153 | Nauru                                |
|  154 | Nepal                                |
|  155 | Netherlands                          |
|  156 | Netherlands Antilles                 |
|  157 | New Caledonia                        |
|  158 | New Zealand                          |
|  159 | Nicaragua                            |
|  160 | Niger                                |
|  161 | Nigeria                              |
|  162 | Niue                                 |
|  163 | Norfolk Island                       |
|  164 | Northern Mariana Islands             |
|  165 | Norway                               |
|  166 | Oman                                 |
|  167 | Pakistan                             |
|  168 | Palau                                |
|  169 | Palestinian Territory                |
|  170 | Panama                               |
|  171 | Papua New Guinea                     |
|  172 | Paraguay                             |
|  173 | Peru                                 |
|  174 | Philippines                          |
|  175 | Pitcairn Islands                     |
|  176 | Poland                               |
|  177 | Portugal                             |
|  178 | Puerto Rico                          |
|  179 | Qatar                                |
|  180 | Reunion                              |
|  181 | Romania                              |
|  182 | Russian Federation                   |
|  183 | Rwanda                               |
|  184 | Samoa                                |
|  185 | San Marino                           |
|  186 | Sao Tome and Principe                |
|  187 | Saudi Arabia                         |
|  188 | Senegal                              |
|  189 | Serbia                               |
|  190 | Seychelles                           |
|  191 | Sierra Leone                         |
|  192 | Singapore                            |
|  193 | Slovakia                             |
|  194 | Slovenia                             |
|  195 | Solomon Islands                      |
|  196 | Somalia                              |
|  197 | South Africa                         |
|  198 | South Georgia and Sandwich Islands   |
|  199 | Spain                                |
|  200 | Sri Lanka                            |
|  201 | St. Helena                           |
|  202 | St. Kitts and Nevis                  |
|  203 | St. Lucia                            |
|  204 | St. Pierre and Miquelon              |
|  205 | St. Vincent and the Grenadines       |
|  206 | Suriname                             |
|  207 | Svalbard                             |
|  208 | Swaziland                            |
|  209 | Sweden                               |
|  210 | Switzerland                          |
|  211 | Taiwan                               |
|  212 | Tajikistan                           |
|  213 | Tanzania                             |
|  214 | Thailand                             |
|  215 | Togo                                 |
|  216 | Tokelau                              |
|  217 | Tonga                                |
|  218 | Trinidad and Tobago                  |
|  219 | Tunisia                              |
|  220 | Turkey                               |
|  221 | Turkmenistan                         |
|  222 | Turks and Caicos Islands             |
|  223 | Tuvalu                               |
|  224 | Uganda                               |
|  225 | Ukraine                              |
|  226 | United Arab Emirates                 |
|  227 | United Kingdom                       |
|  228 | Uruguay                              |
|  229 | USA                                  |
|  230 | US Minor Outlying Islands            |
|  231 | Uzbekistan                           |
|  232 | Vanuatu                              |
|  233 | Vatican City State                   |
|  234 | Venezuela                            |
|  235 | Viet Nam                             |
|  236 | Virgin Islands (British)             |
|  237 | Virgin Islands (U.S.)                |
|  238 | Wallis and Futuna                    |
|  239 | Western Sahara                       |
|  240 | Yemen                                |
|  241 | Zambia                               |
|  242 | Zimbabwe                             |
| 1243 | Iran, Islamic Republic of            |
+------+--------------------------------------+
";


        /// <summary>
        /// Option lists filled by FillLists; each starts empty at type initialization and holds
        /// nothing until FillLists or its own Fill method runs.
        /// </summary>
        public static List<ComboBoxItem> TransitionList = new List<ComboBoxItem>();
        public static List<ComboBoxItem> BehaviorTypes = new List<ComboBoxItem>();
        public static List<ComboBoxItem> MirrorTypes = new List<ComboBoxItem>();
        public static List<ComboBoxItem> AspectTypes = new List<ComboBoxItem>();
        public static List<ComboBoxItem> ScalingTypes = new List<ComboBoxItem>();
        public static List<ComboBoxItem> RotateTypes = new List<ComboBoxItem>();
        public static List<ComboBoxItem> InterlacingTypes = new List<ComboBoxItem>();
        /// <summary>
        /// Extension method that reorders an ObservableCollection in place through Move calls
        /// instead of replacing it, so the same collection instance and its bindings remain and
        /// observers get move notifications.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison, ListSortDirection direction)
        {
            // The sorted copy comes from LINQ with the wrapped comparison; OrderBy is stable, so
            // items that compare as equal keep their current relative order.
            var comparer = new Comparer<T>(comparison);
            List<T> lst = null;
            switch (direction)
            {
                case ListSortDirection.Ascending:
                    // ToList materializes the order before the collection is changed, because the
                    // Move loop below would otherwise alter the sequence being enumerated.
                    lst = collection.OrderBy(x => x, comparer).ToList();
                    break;

                case ListSortDirection.Descending:
                    lst = collection.OrderByDescending(x => x, comparer).ToList();
                    break;
            }

            // Places lst[i] at position i in turn. Items before i are already in final order, so
            // each step only moves the next one forward. The IndexOf scan makes the cost grow with
            // the square of the count.
            for (int i = 0; i < lst.Count(); i++)
            {
                // Trace for [c, a, b] ascending, where lst is [a, b, c]: i=0 moves a from 1 to 0,
                // giving [a, c, b]; i=1 moves b from 2 to 1, giving [a, b, c]; i=2 moves c from 2
                // to 2, which changes nothing.
                collection.Move(collection.IndexOf(lst[i]), i);
            }
        }

        /// <summary>
        /// Fills all seven option lists. Each Fill method only appends and never clears, so a
        /// second call doubles every list.
        /// </summary>
        public static void FillLists()
        {
            FillTransitionList();
            FillBehaviorList();
            FillMirrorTypes();
            FillAspectTypes();
            FillScalingTypes();
            FillRotateTypes();
            FillInterlacingTypes();
        }

        /// <summary>
        /// Interlacing choices; the first item shows the Default text and has an empty Tag, and the
        /// others carry the literal tags "top", "bottom", "inverse", "progressive" and "field".
        /// </summary>
        private static void FillInterlacingTypes()
        {
            ComboBoxItem item = new ComboBoxItem()
            {
                Content = Resources.Default,
                Tag = "",
            };
            InterlacingTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.Field1First,
                Tag = "top",
            };
            InterlacingTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.Field2First,
                Tag = "bottom",
            };
            InterlacingTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.Inverse,
                Tag = "inverse",
            };
            InterlacingTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.Progressive,
                Tag = "progressive",
            };
            InterlacingTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.SingleFieldMode,
                Tag = "field",
            };
            InterlacingTypes.Add(item);
        }

        /// <summary>
        /// Rotation choices with three items: the Default entry with an empty Tag, then "left" and
        /// "right".
        /// </summary>
        private static void FillRotateTypes()
        {

            ComboBoxItem item = new ComboBoxItem()
            {
                Content = Resources.Default,
                Tag = ""
            };
            RotateTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.Left,
                Tag = "left",
            };
            RotateTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.Right,
                Tag = "right",
            };
            RotateTypes.Add(item);
        }

        /// <summary>
        /// Scaling choices. Unlike the other lists, the Default entry here carries the explicit tag
        /// "default" instead of an empty string, so code reading the Tag must expect that value.
        /// </summary>
        private static void FillScalingTypes()
        {
            // Tags "letter-box", "crop" and "none" follow; Content comes from localized resources,
            // so only the Tag should be compared in code.
            ComboBoxItem item = new ComboBoxItem()
            {
                Content = Resources.Default,
                Tag = "default"
            };
            ScalingTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.Letter,
                Tag = "letter-box",
            };
            ScalingTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.Crop,
                Tag = "crop",
            };
            ScalingTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.NoScale,
                Tag = "none",
            };
            ScalingTypes.Add(item);
        }

        /// <summary>
        /// Aspect-ratio choices: after the Default entry with an empty Tag, each ratio uses the
        /// same string for Content and Tag, for example "16:9", so the shown text equals the value.
        /// </summary>
        private static void FillAspectTypes()
        {
            ComboBoxItem item = new ComboBoxItem()
            {
                Content = Resources.Default,
                Tag = ""
            };

            AspectTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = "4:3",
                Tag = "4:3"
            };

            AspectTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = "16:9",
                Tag = "16:9"
            };

            AspectTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = "16:10",
                Tag = "16:10"
            };

            AspectTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = "5:4",
                Tag = "5:4"
            };

            AspectTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = "1:1",
                Tag = "1:1"
            };

            AspectTypes.Add(item);

        }

        /// <summary>
        /// Mirroring choices with the tags "horz", "vert" and "both" after the Default entry with
        /// an empty Tag.
        /// </summary>
        private static void FillMirrorTypes()
        {
            ComboBoxItem item = new ComboBoxItem()
            {
                Content = Resources.Default,
                Tag = ""
            };
            MirrorTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.Horizontal,
                Tag = "horz"
            };
            MirrorTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.Vertical,
                Tag = "vert"
            };
            MirrorTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.Both,
                Tag = "both"
            };
            MirrorTypes.Add(item);
        }

        /// <summary>
        /// Behavior choices whose tags "pause_in", "pause_out", "stop_in" and "stop_out" sit behind
        /// localized labels for pause and stop at start and end.
        /// </summary>
        private static void FillBehaviorList()
        {
            ComboBoxItem item = new ComboBoxItem()
            {
                Content = Resources.Default,
                Tag = ""
            };
            BehaviorTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.FPauseonstart,
                Tag = "pause_in"
            };
            BehaviorTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.FPauseonend,
                Tag = "pause_out"
            };
            BehaviorTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.FStoponstart,
                Tag = "stop_in"
            };
            BehaviorTypes.Add(item);
            item = new ComboBoxItem()
            {
                Content = Resources.FStoponend,
                Tag = "stop_out"
            };
            BehaviorTypes.Add(item);
        }

        /// <summary>
        /// Transition choices. It is public, unlike the other Fill methods, so it can run on its
        /// own; combined with FillLists, that fills TransitionList twice. Only the first entry uses
        /// a resource string; the transition names are fixed English text.
        /// </summary>
        public static void FillTransitionList()
        {
            ComboBoxItem item = new ComboBoxItem()
            {
                Content = Resources.Notransition,
                Tag = ""
            };
            TransitionList.Add(item);

            // Each Tag is the literal string stored for the transition. Most use a lowercase first
            // letter, but the last one keeps "ZigZag" exactly, so Tag matching must keep case as
            // given.
            item = new ComboBoxItem()
            {
                Content = "Barn",
                Tag = "barn"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "Blinds",
                Tag = "blinds"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "CheckerBoard",
                Tag = "checkerBoard"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "Fade",
                Tag = "fade"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "GradientWipe",
                Tag = "gradientWipe"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "Inset",
                Tag = "inset"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "Iris",
                Tag = "iris"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "Pixelate",
                Tag = "pixelate"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "RadialWipe",
                Tag = "radialWipe"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "RandomBars",
                Tag = "randomBars"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "RandomDissolve",
                Tag = "randomDissolve"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "Slide",
                Tag = "slide"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "Spiral",
                Tag = "spiral"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "Stretch",
                Tag = "stretch"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "Strips",
                Tag = "strips"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "Wheel",
                Tag = "wheel"
            };
            TransitionList.Add(item);

            item = new ComboBoxItem()
            {
                Content = "ZigZag",
                Tag = "ZigZag"
            };
            TransitionList.Add(item);
        }

        /// <summary>
        /// GUID from the GuidAttribute of the process's entry assembly, which names the data
        /// folders below. When the attribute is missing it returns the default Guid.
        /// </summary>
        public static Guid AppGuid
        {
            get
            {
                // GetEntryAssembly refers to the starting executable, not the assembly holding
                // this class; AssemblyGuid reads the latter.
                var asm = Assembly.GetEntryAssembly();
                var attributes = asm.GetCustomAttributes(typeof(GuidAttribute), true);
                if (attributes.Any())
                {
                    // Only the first GuidAttribute found is used. A malformed attribute string
                    // makes the Guid constructor throw FormatException instead of falling back.
                    var attribute = attributes[0] as GuidAttribute;
                    if (attribute != null) return new Guid(attribute.Value);
                }

                // Fallback when no attribute exists; the result is the same fixed value on every
                // call.
                return new Guid();

            }
        }

        /// <summary>
        /// Same lookup as AppGuid, but on the assembly that contains StaticClass, so the two differ
        /// when this code runs inside another executable.
        /// </summary>
        public static Guid AssemblyGuid
        {
            get
            {
                // GetExecutingAssembly is resolved from this getter's own code, so moving the
                // getter to another assembly changes the GUID it reports.
                var asm = Assembly.GetExecutingAssembly();
                var attributes = asm.GetCustomAttributes(typeof(GuidAttribute), true);
                if (attributes.Any())
                {
                    var attribute = attributes[0] as GuidAttribute;
                    if (attribute != null) return new Guid(attribute.Value);
                }

                return new Guid();

            }
        }

        /// <summary>
        /// Per-user, per-machine folder for the application: the LocalApplicationData path, then
        /// the braced upper-case AppGuid, with a trailing backslash. It is created on first read.
        /// </summary>
        public static string UserDataFolder
        {
            get
            {

                Guid g = AppGuid;
                string ad = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Format "B" gives the GUID in braces with hyphens, and ToUpper makes the hex
                // digits upper case, so the name has the form
                // {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}. The trailing backslash lets callers
                // append a file name directly.
                string dir = string.Format(@"{0}\{1}\", ad, g.ToString("B").ToUpper());
                // Every read calls CheckDir, so the folder exists when the path is returned, and a
                // lack of permission surfaces here as an exception.
                return CheckDir(dir);
            }
        }
        public static string UserRoamingDataFolder
        {
            get
            {
                Guid g = AppGuid;
                string ad = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string dir = string.Format(@"{0}\{1}\", ad, g.ToString("B").ToUpper());
                return CheckDir(dir);
            }
        }
        /// <summary>
        /// Same layout under CommonApplicationData, shared by all users of the machine, whereas
        /// UserRoamingDataFolder uses the roaming ApplicationData path.
        /// </summary>
        public static string AllUsersDataFolder
        {
            get
            {
                Guid g = AppGuid;
                string ad = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string dir = string.Format(@"{0}\{1}\", ad, g.ToString("B").ToUpper());
                return CheckDir(dir);
            }
        }

        /// <summary>
        /// Makes sure the directory exists and returns the same path unchanged, which lets the
        /// property getters build and create the folder in one expression.
        /// </summary>
        public static string CheckDir(string dir)
        {
            // CreateDirectory also creates missing parent folders and does nothing if the folder
            // already exists, so a folder created between the check and the call causes no error.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Maps an English month name to its number from 1 to 12. The match is exact and
        /// case-sensitive: "March" gives 3, while "march", "Mar" or null give -1.
        /// </summary>
        public static int GetMonth(string s)
        {
            int month = -1;
            // A switch on a null string matches no case, so null reaches the return with the
            // starting value of -1 instead of throwing.
            switch (s)
            {
                case "January":
                    month = 1;
                    break;

                case "February":
                    month = 2;
                    break;

                case "March":
                    month = 3;
                    break;

                case "April":
                    month = 4;
                    break;

                case "May":
                    month = 5;
                    break;

                case "June":
                    month = 6;
                    break;

                case "July":
                    month = 7;
                    break;

                case "August":
                    month = 8;
                    break;

                case "September":
                    month = 9;
                    break;

                case "October":
                    month = 10;
                    break;

                case "November":
                    month = 11;
                    break;

                case "December":
                    month = 12;
                    break;
            }

            // Callers must check for -1 before using the result as a month, for example before
            // building a DateTime.
            return month;
        }



    }
}
