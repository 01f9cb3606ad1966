// Stand-ins for three plugins of the Medialooks SDK that BrinoVio adds to its playlists and live sources:
// MLCHARGENLib.CoMLCharGenClass (the character generator for titles), MCOLORSLib.CoMColorsClass (colour
// correction) and MCCDisplayLib.MCCDisplayClass (closed captions). Nothing is drawn: the character generator
// keeps the items of the composition it loads.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MLCHARGENLib
{
    public class CoMLCharGenClass
    {
        private readonly List<string> _items = new List<string>();

        /// <summary>Loads a composition (&lt;ml-chargen&gt; XML); its items are the &lt;cg-item id='..'&gt; elements.</summary>
        public void LoadFromXML(string bsXml, int nReserved)
        {
            List<string> items = XElement.Parse(bsXml).Descendants("cg-item")
                .Select(item => (string)item.Attribute("id"))
                .Where(id => id != null)
                .ToList();
            _items.Clear();
            _items.AddRange(items);
        }

        public void GetItemsCount(ref int pnCount)
        {
            pnCount = _items.Count;
        }

        public void GetItem(int nIndex, ref string pbsItemID)
        {
            pbsItemID = _items[nIndex];
        }

        public void RemoveItem(string bsItemID, double dblTime)
        {
            _items.Remove(bsItemID);
        }

        /// <summary>Would set a property ("img::path", ...) of an item as it is drawn; nothing is drawn.</summary>
        public void SetItemProperties(string bsItemID, string bsName, string bsValue, string bsProps, double dblTime)
        {
        }
    }
}

namespace MCOLORSLib
{
    /// <summary>The colour correction plugin; BrinoVio only adds it to and removes it from its sources.</summary>
    public class CoMColorsClass
    {
    }
}

namespace MCCDisplayLib
{
    /// <summary>The closed captions plugin; BrinoVio only adds it to and removes it from its sources.</summary>
    public class MCCDisplayClass
    {
    }
}
