// Stand-in for the items (MItem) of the Medialooks MPlatform SDK (MPLATFORMLib): a playlist item that is a
// file, a live source, a sub-playlist or a command; a writer's scheduler task is a command item too.
using System;
using System.Linq;
using System.Xml.Linq;

namespace MPLATFORMLib
{
    internal sealed class ItemObject : MPlaylistBase, MItem
    {
        private readonly MPlaylistBase _owner;
        private readonly eMItemType _type;
        private string _command = string.Empty;
        private string _commandParam = string.Empty;
        private object _commandValue;

        internal ItemObject(MPlaylistBase owner, eMItemType type)
        {
            _owner = owner;
            _type = type;
            State = eMState.eMS_Stopped;
        }

        /// <summary>An item for a path: a live source when the props say "live", a sub-playlist when they say
        /// "playlist" (the path is its first file), else a file. Other props are "name=value" pairs.</summary>
        internal static ItemObject Create(MPlaylistBase owner, string path, string props)
        {
            string[] words = (props ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            eMItemType type = words.Contains("live")
                ? eMItemType.eMPIT_Live
                : words.Contains("playlist") ? eMItemType.eMPIT_Playlist : eMItemType.eMPIT_File;
            var item = new ItemObject(owner, type);
            item.FileNameSet(path, props);
            if (type == eMItemType.eMPIT_Playlist)
            {
                int first = 0;
                item.PlaylistAdd(null, path, string.Empty, ref first, out MItem _);
            }
            return item;
        }

        /// <summary>Only a file item plays a file; a sub-playlist lasts as long as its items.</summary>
        protected override bool PlaysFile => _type == eMItemType.eMPIT_File;

        protected override double Duration => PlaysFile ? FileDuration : base.Duration;

        protected override string[] DeviceList(string bsDevType)
        {
            return _type == eMItemType.eMPIT_Live ? LiveDevices(bsDevType) : base.DeviceList(bsDevType);
        }

        /// <summary>An item's position moves on with its playlist's: working it out works out the playlist's.</summary>
        internal override void Advance()
        {
            _owner?.Advance();
        }

        public void ItemTypeGet(out eMItemType peType)
        {
            peType = _type;
        }

        /// <summary>Where the item starts in its playlist (seconds) and its index there (-1: in none).</summary>
        public void ItemPosGet(out double pdblPos, out int pnIndex)
        {
            pnIndex = _owner?.IndexOf(this) ?? -1;
            pdblPos = pnIndex >= 0 ? _owner.OffsetOf(pnIndex) : 0.0;
        }

        public void ItemPlayTimeGet(out double pdblPlayTime)
        {
            pdblPlayTime = PlayTime;
        }

        /// <summary>Start offset and play time as times of day; items here have no scheduled start.</summary>
        public void ItemTimesGet(out M_DATETIME pdtOffset, out M_DATETIME pdtDuration, out eMStartType peStartType)
        {
            ItemPosGet(out double pos, out int _);
            pdtOffset = ToDateTime(pos);
            pdtDuration = ToDateTime(PlayTime);
            peStartType = eMStartType.eMST_Off;
        }

        private static M_DATETIME ToDateTime(double seconds)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            return new M_DATETIME
            {
                nHour = (int)span.TotalHours,
                nMinute = span.Minutes,
                nSecond = span.Seconds,
                nMilliseconds = span.Milliseconds
            };
        }

        public void ItemCommandSet(string bsCommand, string bsParam, object pValue)
        {
            _command = bsCommand ?? string.Empty;
            _commandParam = bsParam ?? string.Empty;
            _commandValue = pValue;
        }

        public void ItemCommandGet(out string pbsCommand, out string pbsParam, out object ppValue)
        {
            pbsCommand = _command;
            pbsParam = _commandParam;
            ppValue = _commandValue;
        }

        /// <summary>Writes the item: type, command, file state and (for a sub-playlist) its items.</summary>
        internal XElement SaveItem(string elementName)
        {
            var xml = new XElement(elementName);
            SaveList(xml);
            xml.SetAttributeValue("type", _type);
            xml.SetAttributeValue("command", _command);
            xml.SetAttributeValue("param", _commandParam);
            return xml;
        }

        internal static ItemObject Load(MPlaylistBase owner, XElement xml)
        {
            var item = new ItemObject(owner, (eMItemType)Enum.Parse(typeof(eMItemType), (string)xml.Attribute("type")));
            item.LoadList(xml);
            item._command = (string)xml.Attribute("command") ?? string.Empty;
            item._commandParam = (string)xml.Attribute("param") ?? string.Empty;
            return item;
        }
    }
}
