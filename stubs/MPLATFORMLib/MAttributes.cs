// Stand-in for the attribute sets (IMAttributes) of the Medialooks MPlatform SDK (MPLATFORMLib):
// named string values, as a writer's format or codec and a mixer element have them (the objects keep their props in one too).
// Their "info" names the attributes set so far (plain strings: no type, help, defaults or option lists).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MPLATFORMLib
{
    internal class MAttributes : IMAttributes
    {
        private readonly List<string> _names = new List<string>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>The name/value pairs of a "name=value name='value'" string.</summary>
        internal static IEnumerable<KeyValuePair<string, string>> Pairs(string text)
        {
            return Regex.Matches(text ?? string.Empty, @"([^\s=]+)=(?:'([^']*)'|(\S*))").Cast<Match>()
                .Select(match => new KeyValuePair<string, string>(match.Groups[1].Value, match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value));
        }

        /// <summary>Sets the attributes of a "name=value name='value'" string.</summary>
        internal void SetFromString(string attributes)
        {
            foreach (KeyValuePair<string, string> pair in Pairs(attributes))
            {
                AttributesStringSet(pair.Key, pair.Value);
            }
        }

        /// <summary>The attributes in the order they were first set.</summary>
        internal List<KeyValuePair<string, string>> ToList()
        {
            lock (_values)
            {
                return _names.Select(name => new KeyValuePair<string, string>(name, _values[name])).ToList();
            }
        }

        internal void Clear()
        {
            lock (_values)
            {
                _names.Clear();
                _values.Clear();
            }
        }

        internal bool TryGet(string name, out string value)
        {
            lock (_values)
            {
                return _values.TryGetValue(name, out value);
            }
        }

        public void AttributesStringSet(string bsName, string bsValue)
        {
            lock (_values)
            {
                if (!_values.ContainsKey(bsName))
                {
                    _names.Add(bsName);
                }
                _values[bsName] = bsValue ?? string.Empty;
            }
        }

        public void AttributesStringGet(string bsName, out string pbsValue)
        {
            pbsValue = TryGet(bsName, out string value) ? value : string.Empty;
        }

        /// <summary>A bool attribute as 1/0: "true", "yes" or a non-zero number are true.</summary>
        public void AttributesBoolGet(string bsName, ref int pbValue)
        {
            if (TryGet(bsName, out string value))
            {
                string text = value.Trim().ToLowerInvariant();
                pbValue = text == "true" || text == "yes" || (int.TryParse(text, out int number) && number != 0) ? 1 : 0;
            }
        }

        /// <summary>Whether the attribute is set (1/0) and its value (null when not set).</summary>
        public void AttributesHave(string bsName, out int pbHave, out string pbsValue)
        {
            pbHave = TryGet(bsName, out pbsValue) ? 1 : 0;
        }

        public void AttributesInfoGetCount(out int pnCount)
        {
            lock (_values)
            {
                pnCount = _names.Count;
            }
        }

        public void AttributesInfoGetByIndex(int nIndex, out string pbsName)
        {
            lock (_values)
            {
                pbsName = _names[nIndex];
            }
        }

        /// <summary>What is known of an attribute: nothing, as attributes here are plain strings with no type, help, default or list of values.</summary>
        public void AttributesInfoGet(string bsName, eMInfoType eInfo, out string pbsInfo)
        {
            pbsInfo = string.Empty;
        }
    }
}
