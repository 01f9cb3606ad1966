// Stand-in for the playlist side of the Medialooks MPlatform SDK (MPLATFORMLib): a list of items with a
// current item and a background item, shared by the playlist object and by items that are sub-playlists.
// While a playlist runs, its position moves on with the clock from item to item (worked out when it is asked for).
// Persistence writes and reads the items (a plain XML format of this stand-in).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MPLATFORMLib
{
    public abstract class MPlaylistBase : MFileBase, IMPlaylist
    {
        private readonly List<ItemObject> _items = new List<ItemObject>();
        private ItemObject _background;
        private ItemObject _playing;
        private int _current;

        /// <summary>A playlist lasts as long as its items play.</summary>
        protected override double Duration
        {
            get
            {
                lock (Sync)
                {
                    return _items.Sum(item => item.PlayTime);
                }
            }
        }

        /// <summary>A playlist shows its current item at that item's position now.</summary>
        protected override double FramePosition
        {
            get
            {
                lock (Sync)
                {
                    double pos = Position;
                    if (_current < _items.Count)
                    {
                        Now(out pos, null);
                    }
                    return pos;
                }
            }
        }

        /// <summary>Where the playlist is now: the index of its item and the position in it. While it runs, the current item's
        /// position moves on with the clock at the playlist's rate, from its in point; at the item's end it plays again from its
        /// in point when it loops, else the next item plays from its in point. An item of unknown length (0) plays on; after the
        /// last item a looping playlist goes back to its first item, else the position holds at its end. Each item that ends
        /// adds "EOF" to the events (when they are asked for), and the end of the list "EOL".</summary>
        private int Now(out double itemPos, List<KeyValuePair<string, object>> events)
        {
            int index = _current;
            ItemObject item = _items[index];
            itemPos = Math.Max(item.InPoint, item.Position + Played);
            while (item.PlayTime > 0 && itemPos >= item.InPoint + item.PlayTime)
            {
                double end = item.InPoint + item.PlayTime;
                if (Loops(item))
                {
                    itemPos = item.InPoint + (itemPos - item.InPoint) % item.PlayTime;
                    break;
                }
                bool last = index + 1 == _items.Count;
                if (last && !Loops(this))
                {
                    if (index != _current || item.Position < end)
                    {
                        events?.Add(new KeyValuePair<string, object>("EOF", item));
                        events?.Add(new KeyValuePair<string, object>("EOL", null));
                    }
                    itemPos = end;
                    break;
                }
                events?.Add(new KeyValuePair<string, object>("EOF", item));
                itemPos -= end;
                index = last ? 0 : index + 1;
                item = _items[index];
                itemPos += item.InPoint;
            }
            return index;
        }

        /// <summary>Whether an item or playlist plays again at its end: its "loop" prop is set, and not "false" or "0".</summary>
        private static bool Loops(MObjectBase source)
        {
            source.PropsGet("loop", out string loop);
            return !string.IsNullOrEmpty(loop) && loop != "false" && loop != "0";
        }

        /// <summary>Keeps where the playlist is now; while it runs, raises "EOF" for each item that ended and "EOL" at the end of
        /// the list, then "switch" "to" when it plays another item than the one it last raised it for (so also for the first item
        /// it plays), unless an "EOF" handler has played another item meanwhile.</summary>
        internal override void Advance()
        {
            var events = new List<KeyValuePair<string, object>>();
            ItemObject switchedTo = null;
            lock (Sync)
            {
                if (_current < _items.Count)
                {
                    bool running = State == eMState.eMS_Running;
                    _current = Now(out double pos, running ? events : null);
                    _items[_current].Position = pos;
                    if (running && _items[_current] != _playing)
                    {
                        switchedTo = _playing = _items[_current];
                    }
                }
                Restart();
            }
            foreach (KeyValuePair<string, object> ended in events)
            {
                RaiseEvent(ended.Key, string.Empty, ended.Value);
            }
            if (switchedTo != null && switchedTo == _playing)
            {
                RaiseEvent("switch", "to", switchedTo);
            }
        }

        protected override bool PlaysFile => false;

        internal int IndexOf(ItemObject item)
        {
            lock (Sync)
            {
                return _items.IndexOf(item);
            }
        }

        /// <summary>Where the item at an index starts in the playlist (seconds).</summary>
        internal double OffsetOf(int index)
        {
            lock (Sync)
            {
                return _items.Take(index).Sum(item => item.PlayTime);
            }
        }

        /// <summary>Adds an item at an index (-1: at the end) and gives back the index it got; the first item of an empty list
        /// plays from when it is added.</summary>
        public void PlaylistAdd(object pSource, string bsPath, string bsProps, ref int pnIndex, out MItem ppItem)
        {
            ItemObject item = ItemObject.Create(this, bsPath, bsProps);
            lock (Sync)
            {
                if (_items.Count == 0)
                {
                    Restart();
                }
                if (pnIndex < 0 || pnIndex > _items.Count)
                {
                    pnIndex = _items.Count;
                }
                _items.Insert(pnIndex, item);
                if (pnIndex <= _current && _items.Count > 1)
                {
                    _current++;
                }
            }
            ppItem = item;
        }

        public void PlaylistGetCount(out int pnCount, out double pdblDuration)
        {
            lock (Sync)
            {
                pnCount = _items.Count;
                pdblDuration = Duration;
            }
        }

        /// <summary>The item at an index (-1: the current item), where it starts and its path.</summary>
        public void PlaylistGetByIndex(int nIndex, out double pdblPos, out string pbsName, out MItem ppItem)
        {
            lock (Sync)
            {
                int index = nIndex < 0 ? _current : nIndex;
                ItemObject item = _items[index];
                pdblPos = OffsetOf(index);
                item.FileNameGet(out pbsName);
                ppItem = item;
            }
        }

        /// <summary>The current item, the next one (-1: none), the position in the item and in the playlist.</summary>
        public void PlaylistPosGet(out int pnIndex, out int pnNextIndex, out double pdblItemPos, out double pdblPlaylistPos)
        {
            Advance();
            lock (Sync)
            {
                pnIndex = _current;
                pnNextIndex = _current + 1 < _items.Count ? _current + 1 : -1;
                pdblItemPos = 0.0;
                pdblPlaylistPos = 0.0;
                if (_current < _items.Count)
                {
                    ItemObject item = _items[_current];
                    pdblItemPos = item.Position;
                    pdblPlaylistPos = OffsetOf(_current) + Math.Max(0.0, pdblItemPos - item.InPoint);
                }
            }
        }

        /// <summary>Makes the item at an index the current one, at a position it plays on from; raises "switch" "to", except on a
        /// playlist still closed, which raises it once it plays.</summary>
        public void PlaylistPosSet(int nIndex, double dblPos, double dblTime)
        {
            ItemObject item;
            bool closed;
            lock (Sync)
            {
                item = _items[nIndex];
                _current = nIndex;
                closed = State == eMState.eMS_Closed;
                _playing = closed ? null : item;
                item.Position = dblPos;
                Restart();
            }
            if (!closed)
            {
                RaiseEvent("switch", "to", item);
            }
        }

        public void PlaylistRemove(MItem pItem)
        {
            lock (Sync)
            {
                int index = _items.IndexOf(pItem as ItemObject);
                _items.RemoveAt(index);
                if (index < _current || _current >= _items.Count)
                {
                    _current = Math.Max(0, _current - 1);
                }
            }
        }

        /// <summary>Moves the item at an index by an offset (kept within the list).</summary>
        public void PlaylistReorder(int nIndex, int nOffset)
        {
            lock (Sync)
            {
                ItemObject item = _items[nIndex];
                ItemObject current = _current < _items.Count ? _items[_current] : null;
                int newIndex = Math.Max(0, Math.Min(_items.Count - 1, nIndex + nOffset));
                _items.RemoveAt(nIndex);
                _items.Insert(newIndex, item);
                if (current != null)
                {
                    _current = _items.IndexOf(current);
                }
            }
        }

        /// <summary>Sets the item shown when nothing plays; an empty path clears it.</summary>
        public void PlaylistBackgroundSet(object pSource, string bsPath, string bsProps, out MItem ppItem)
        {
            ItemObject background = string.IsNullOrEmpty(bsPath) ? null : ItemObject.Create(this, bsPath, bsProps);
            lock (Sync)
            {
                _background = background;
            }
            ppItem = background;
        }

        public void PlaylistBackgroundGet(out string pbsPath, out MItem ppItem)
        {
            ItemObject background;
            lock (Sync)
            {
                background = _background;
            }
            pbsPath = string.Empty;
            background?.FileNameGet(out pbsPath);
            ppItem = background;
        }

        protected override void Write(XElement xml)
        {
            SaveList(xml);
        }

        protected override void Read(XElement xml)
        {
            Restart();
            LoadList(xml);
        }

        /// <summary>Writes the file state, the items, the background and the current index.</summary>
        internal void SaveList(XElement xml)
        {
            SaveFile(xml);
            lock (Sync)
            {
                xml.SetAttributeValue("current", _current);
                foreach (ItemObject item in _items)
                {
                    xml.Add(item.SaveItem("item"));
                }
                if (_background != null)
                {
                    xml.Add(_background.SaveItem("background"));
                }
            }
        }

        internal void LoadList(XElement xml)
        {
            LoadFile(xml);
            List<ItemObject> items = xml.Elements("item").Select(item => ItemObject.Load(this, item)).ToList();
            XElement background = xml.Element("background");
            lock (Sync)
            {
                _items.Clear();
                _items.AddRange(items);
                _background = background == null ? null : ItemObject.Load(this, background);
                _current = Math.Max(0, Math.Min(_items.Count - 1, (int?)xml.Attribute("current") ?? 0));
            }
        }
    }
}
