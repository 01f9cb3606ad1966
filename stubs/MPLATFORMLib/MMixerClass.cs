// Stand-in for MPLATFORMLib.MMixerClass, the mixer object of the Medialooks MPlatform SDK, and for its scene
// elements (MElement): named scenes of elements with attributes and a position (x, y, w, h), and the
// streams added to it. Nothing is composed: its frames are black like those of the other objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MPLATFORMLib
{
    public class MMixerClass : MObjectBase, IMSource
    {
        private readonly Dictionary<string, MElementObject> _scenes = new Dictionary<string, MElementObject>();
        private readonly List<KeyValuePair<string, ItemObject>> _streams = new List<KeyValuePair<string, ItemObject>>();
        private string _activeScene;

        /// <summary>Adds an empty scene; an empty id gets one ("scene-N"), which is given back.</summary>
        public void ScenesAdd(string bsProps, ref string pbsSceneID, out IMElements ppRoot)
        {
            var root = new MElementObject();
            lock (Sync)
            {
                if (string.IsNullOrEmpty(pbsSceneID))
                {
                    pbsSceneID = "scene-" + (_scenes.Count + 1);
                }
                _scenes[pbsSceneID] = root;
            }
            root.SetFromString(bsProps);
            ppRoot = root;
        }

        public void ScenesActiveSet(string bsSceneID, string bsProps)
        {
            lock (Sync)
            {
                _activeScene = bsSceneID;
            }
        }

        /// <summary>The active scene: its id, the number of active scenes and its root.</summary>
        public void ScenesActiveGet(ref string pbsSceneID, out int pnActiveCount, out IMElements ppRoot)
        {
            lock (Sync)
            {
                pbsSceneID = _activeScene;
                pnActiveCount = _activeScene == null ? 0 : 1;
                ppRoot = _activeScene == null ? null : _scenes[_activeScene];
            }
        }

        /// <summary>The topmost element of the active scene whose rectangle holds the point (null: none).</summary>
        public void ScenesElementGetByPos(double dblX, double dblY, int nReserved, out MElement ppElement)
        {
            MElementObject root;
            lock (Sync)
            {
                root = _activeScene == null ? null : _scenes[_activeScene];
            }
            ppElement = root?.ElementAt(dblX, dblY);
        }

        /// <summary>Adds a stream (an item for a source or path) under an id.</summary>
        public void StreamsAdd(string bsStreamID, object pSource, string bsPath, string bsProps, out MItem ppItem, double dblTime)
        {
            ItemObject item = ItemObject.Create(null, bsPath, bsProps);
            lock (Sync)
            {
                _streams.Add(new KeyValuePair<string, ItemObject>(bsStreamID, item));
            }
            ppItem = item;
        }

        public void StreamsGetByIndex(int nIndex, out string pbsStreamID, out MItem ppItem)
        {
            lock (Sync)
            {
                pbsStreamID = _streams[nIndex].Key;
                ppItem = _streams[nIndex].Value;
            }
        }
    }

    internal sealed class MElementObject : MAttributes, MElement
    {
        private readonly List<MElementObject> _children = new List<MElementObject>();
        private MElementObject _parent;

        public void ElementsAdd(string bsID, string bsType, string bsAttributes, out MElement ppElement, double dblTime)
        {
            var element = new MElementObject { _parent = this };
            element.SetFromString(bsAttributes);
            lock (_children)
            {
                element.AttributesStringSet("id", string.IsNullOrEmpty(bsID) ? "element-" + (_children.Count + 1) : bsID);
                _children.Add(element);
            }
            if (!string.IsNullOrEmpty(bsType))
            {
                element.AttributesStringSet("type", bsType);
            }
            ppElement = element;
        }

        public void ElementsGetCount(out int pnCount)
        {
            lock (_children)
            {
                pnCount = _children.Count;
            }
        }

        public void ElementsGetByIndex(int nIndex, out MElement ppElement)
        {
            lock (_children)
            {
                ppElement = _children[nIndex];
            }
        }

        /// <summary>The element's rectangle: its x, y, w, h attributes.</summary>
        public void ElementAbsolutePosGet(out double pdblX, out double pdblY, out double pdblWidth, out double pdblHeight)
        {
            pdblX = Number("x");
            pdblY = Number("y");
            pdblWidth = Number("w");
            pdblHeight = Number("h");
        }

        public void ElementAbsolutePosSet(double dblX, double dblY, double dblWidth, double dblHeight)
        {
            AttributesStringSet("x", dblX.ToString(CultureInfo.InvariantCulture));
            AttributesStringSet("y", dblY.ToString(CultureInfo.InvariantCulture));
            AttributesStringSet("w", dblWidth.ToString(CultureInfo.InvariantCulture));
            AttributesStringSet("h", dblHeight.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Moves the element by an offset among its siblings (kept within the list).</summary>
        public void ElementReorder(int nOffset)
        {
            lock (_parent._children)
            {
                List<MElementObject> siblings = _parent._children;
                int index = siblings.IndexOf(this);
                siblings.RemoveAt(index);
                siblings.Insert(Math.Max(0, Math.Min(siblings.Count, index + nOffset)), this);
            }
        }

        /// <summary>An action on the element; it is kept as the attribute of that name.</summary>
        public void ElementInvoke(string bsAction, string bsParam, double dblTime)
        {
            AttributesStringSet(bsAction, bsParam);
        }

        private double Number(string name)
        {
            return TryGet(name, out string value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : 0.0;
        }

        /// <summary>The last (topmost) element in this tree whose rectangle holds the point.</summary>
        internal MElementObject ElementAt(double x, double y)
        {
            List<MElementObject> children;
            lock (_children)
            {
                children = _children.ToList();
            }
            for (int i = children.Count - 1; i >= 0; i--)
            {
                MElementObject found = children[i].ElementAt(x, y);
                if (found != null)
                {
                    return found;
                }
                children[i].ElementAbsolutePosGet(out double left, out double top, out double width, out double height);
                if (x >= left && x <= left + width && y >= top && y <= top + height && width > 0 && height > 0)
                {
                    return children[i];
                }
            }
            return null;
        }
    }
}
