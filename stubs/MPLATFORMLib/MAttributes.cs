// Stand-in for the attribute sets (IMAttributes) of the Medialooks MPlatform SDK (MPLATFORMLib):
// named string values, as a writer's format or codec and a mixer element have them.
// Their "info" describes the attributes set so far (plain strings, no help, defaults or option lists).
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace MPLATFORMLib
{
    internal class MAttributes : IMAttributes
    {
        private readonly List<string> _names = new List<string>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>Sets the attributes of a "name=value name='value'" string.</summary>
        internal void SetFromString(string attributes)
        {
            foreach (Match match in Regex.Matches(attributes ?? string.Empty, @"([^\s=]+)=(?:'([^']*)'|(\S*))"))
            {
                AttributesStringSet(match.Groups[1].Value, match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value);
            }
        }

        /// <summary>The attributes as " prefixname='value'" pairs.</summary>
        internal void AppendTo(StringBuilder text, string prefix)
        {
            lock (_values)
            {
                foreach (string name in _names)
                {
                    text.Append(' ').Append(prefix).Append(name).Append("='").Append(_values[name]).Append('\'');
                }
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

        /// <summary>What is known of an attribute: its type is a plain string; no help, default or list of values.</summary>
        public void AttributesInfoGet(string bsName, eMInfoType eInfo, out string pbsInfo)
        {
            pbsInfo = eInfo == eMInfoType.eMIT_Type ? "string" : string.Empty;
        }
    }
}
