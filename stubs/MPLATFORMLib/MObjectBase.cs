// Stand-in for what all Medialooks MPlatform objects (MPLATFORMLib) have in common: object name and state,
// props, video/audio formats, devices, plugins, the OnEvent event, frames and persistence.
// No video is decoded, captured or shown: frames are black frames of the object's video format,
// handed out at its frame rate. There is no hardware: besides "<None>" a live source has one stand-in video input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace MPLATFORMLib
{
    public abstract class MObjectBase : IMObject, IMProps, IMFormat
    {
        /// <summary>The video format of frames when the code has set none: 1920x1080, 25 frames per second.</summary>
        internal static readonly M_VID_PROPS DefaultVideo = new M_VID_PROPS
        {
            eVideoFormat = eMVideoFormat.eMVF_HD1080_25p,
            fccType = eMFCC.eMFCC_ARGB32,
            nWidth = 1920,
            nHeight = 1080,
            nRowBytes = 1920 * 4,
            eInterlace = eMInterlace.eMI_Progressive,
            nAspectX = 16,
            nAspectY = 9,
            dblRate = 25.0
        };

        /// <summary>The one video input of the stand-in (besides "&lt;None&gt;"): no hardware behind it, its frames are black.</summary>
        internal const string StandInInput = "Stand-in video input";

        /// <summary>The audio format of frames when the code has set none: two channels, 48 kHz, 16 bits (silent).</summary>
        private static readonly M_AUD_PROPS DefaultAudio = new M_AUD_PROPS { nChannels = 2, nSamplesPerSec = 48000, nBitsPerSample = 16 };

        protected static readonly Stopwatch Clock = Stopwatch.StartNew();

        protected readonly object Sync = new object();
        private readonly MAttributes _props = new MAttributes();
        private readonly Dictionary<eMFormatType, M_VID_PROPS> _videoFormats = new Dictionary<eMFormatType, M_VID_PROPS>();
        private readonly Dictionary<eMFormatType, M_AUD_PROPS> _audioFormats = new Dictionary<eMFormatType, M_AUD_PROPS>();
        private readonly Dictionary<string, string[]> _devices = new Dictionary<string, string[]>();
        private static int _created;
        private string _name;

        /// <summary>Each object gets a name of its own, as "MPlaylist1"; events carry it as their channel.</summary>
        protected MObjectBase()
        {
            _name = GetType().Name.Replace("Class", string.Empty) + Interlocked.Increment(ref _created);
        }

        private readonly List<KeyValuePair<IMEvents_OnEventEventHandler, SynchronizationContext>> _handlers =
            new List<KeyValuePair<IMEvents_OnEventEventHandler, SynchronizationContext>>();

        /// <summary>Each handler gets the events on the thread it subscribed from (a window's thread), as COM hands an
        /// object's events to its subscriber's apartment, whichever thread of the object raises them: queued there, so an
        /// event worked out during a call of that thread (as "switch" while it asks for the position) comes after the call.</summary>
        public event IMEvents_OnEventEventHandler OnEvent
        {
            add
            {
                lock (_handlers)
                {
                    _handlers.Add(new KeyValuePair<IMEvents_OnEventEventHandler, SynchronizationContext>(value, SynchronizationContext.Current));
                }
            }
            remove
            {
                lock (_handlers)
                {
                    int index = _handlers.FindLastIndex(handler => handler.Key == value);
                    if (index >= 0)
                    {
                        _handlers.RemoveAt(index);
                    }
                }
            }
        }

        protected eMState State { get; set; } = eMState.eMS_Closed;

        #region Object

        public void ObjectNameSet(string bsName)
        {
            _name = bsName ?? string.Empty;
        }

        public void ObjectNameGet(out string pbsName)
        {
            pbsName = _name;
        }

        public virtual void ObjectStateGet(out eMState peState)
        {
            peState = State;
        }

        public virtual void ObjectStart(object pSource)
        {
            State = eMState.eMS_Running;
        }

        public virtual void ObjectClose()
        {
            State = eMState.eMS_Closed;
        }

        /// <summary>Would offer the object to other programs as a virtual source; the stand-in has no such system device.</summary>
        public void ObjectVirtualSourceCreate(int nReserved, string bsName, string bsProps)
        {
        }

        protected void RaiseEvent(string bsEventName, string bsEventParam, object pEventObject)
        {
            List<KeyValuePair<IMEvents_OnEventEventHandler, SynchronizationContext>> handlers;
            lock (_handlers)
            {
                handlers = _handlers.ToList();
            }
            foreach (KeyValuePair<IMEvents_OnEventEventHandler, SynchronizationContext> handler in handlers)
            {
                if (handler.Value == null)
                {
                    handler.Key(_name, bsEventName, bsEventParam, pEventObject);
                }
                else
                {
                    handler.Value.Post(_ => handler.Key(_name, bsEventName, bsEventParam, pEventObject), null);
                }
            }
        }

        #endregion

        #region Props

        public void PropsSet(string bsName, string bsValue)
        {
            _props.AttributesStringSet(bsName, bsValue);
        }

        /// <summary>The value of a prop; null for a prop never set.</summary>
        public void PropsGet(string bsName, out string pbsValue)
        {
            _props.TryGet(bsName, out pbsValue);
        }

        /// <summary>Number of child nodes of a node of the props tree ("a::b::c"); "" is the root.</summary>
        public void PropsGetCount(string bsNodeName, out int pnCount)
        {
            pnCount = ChildNodes(bsNodeName).Count;
        }

        public void PropsGetByIndex(string bsNodeName, int nIndex, out string pbsName, out string pbsValue, out int pnChildCount)
        {
            List<string> children = ChildNodes(bsNodeName);
            pbsName = children[nIndex];
            string fullName = string.IsNullOrEmpty(bsNodeName) ? pbsName : bsNodeName + "::" + pbsName;
            PropsGet(fullName, out pbsValue);
            pnChildCount = ChildNodes(fullName).Count;
        }

        private List<string> ChildNodes(string node)
        {
            string prefix = string.IsNullOrEmpty(node) ? string.Empty : node + "::";
            return _props.ToList().Select(prop => prop.Key)
                .Where(name => name.StartsWith(prefix, StringComparison.Ordinal) && name.Length > prefix.Length)
                .Select(name => name.Substring(prefix.Length))
                .Select(rest => rest.IndexOf("::", StringComparison.Ordinal) < 0 ? rest : rest.Substring(0, rest.IndexOf("::", StringComparison.Ordinal)))
                .Distinct()
                .ToList();
        }

        /// <summary>Sets the props of a "name=value name='value'" string.</summary>
        internal void PropsSetFromString(string props)
        {
            _props.SetFromString(props);
        }

        #endregion

        #region Formats

        public void FormatVideoGet(eMFormatType eType, out M_VID_PROPS pProps, out int pnIndex, out string pbsName)
        {
            lock (Sync)
            {
                pProps = _videoFormats.TryGetValue(eType, out M_VID_PROPS props) ? props : DefaultVideo;
            }
            pnIndex = Array.IndexOf(VideoFormats(eType), pProps);
            pbsName = pProps.eVideoFormat.ToString();
        }

        public void FormatVideoSet(eMFormatType eType, ref M_VID_PROPS pProps)
        {
            lock (Sync)
            {
                _videoFormats[eType] = pProps;
            }
        }

        /// <summary>The formats to choose from: the stand-in video input, when it is chosen, offers 1080p25 as its input format;
        /// no encoder offers any.</summary>
        private M_VID_PROPS[] VideoFormats(eMFormatType eType)
        {
            DeviceGet("video", out string input, out string _, out int _);
            return eType == eMFormatType.eMFT_Input && input == StandInInput ? new[] { DefaultVideo } : new M_VID_PROPS[0];
        }

        public void FormatVideoGetCount(eMFormatType eType, out int pnCount)
        {
            pnCount = VideoFormats(eType).Length;
        }

        public void FormatVideoGetByIndex(eMFormatType eType, int nIndex, out M_VID_PROPS pProps, out string pbsName)
        {
            pProps = VideoFormats(eType)[nIndex];
            pbsName = pProps.eVideoFormat.ToString();
        }

        public void FormatAudioGet(eMFormatType eType, out M_AUD_PROPS pProps, out int pnIndex, out string pbsName)
        {
            lock (Sync)
            {
                _audioFormats.TryGetValue(eType, out pProps);
            }
            pnIndex = -1;
            pbsName = pProps.Equals(default(M_AUD_PROPS)) ? string.Empty : pProps.nChannels + " ch, " + pProps.nSamplesPerSec + " Hz, " + pProps.nBitsPerSample + " bit";
        }

        public void FormatAudioSet(eMFormatType eType, ref M_AUD_PROPS pProps)
        {
            lock (Sync)
            {
                _audioFormats[eType] = pProps;
            }
        }

        /// <summary>The audio formats to choose from: none, as for video.</summary>
        public void FormatAudioGetCount(eMFormatType eType, out int pnCount)
        {
            pnCount = 0;
        }

        public void FormatAudioGetByIndex(eMFormatType eType, int nIndex, out M_AUD_PROPS pProps, out string pbsName)
        {
            throw new ArgumentOutOfRangeException(nameof(nIndex), nIndex, "There are no audio formats to choose from.");
        }

        #endregion

        #region Devices

        /// <summary>The devices of a type ("video", "ext_audio", "renderer", ...) this object can use.</summary>
        protected virtual string[] DeviceList(string bsDevType)
        {
            return new string[0];
        }

        /// <summary>The devices of a live source: video input "&lt;None&gt;" or the stand-in input, which has the lines "SDI" and "HDMI".
        /// It gives no dev_class param, so the program shows it with its DirectShow icon.</summary>
        protected string[] LiveDevices(string bsDevType)
        {
            if (bsDevType == "video")
            {
                return new[] { "<None>", StandInInput };
            }
            DeviceGet("video", out string input, out string _, out int _);
            return bsDevType == "video::line-in" && input == StandInInput ? new[] { "SDI", "HDMI" } : new string[0];
        }

        public void DeviceGetCount(int nReserved, string bsDevType, out int pnCount)
        {
            pnCount = DeviceList(bsDevType).Length;
        }

        public void DeviceGetByIndex(int nReserved, string bsDevType, int nIndex, out string pbsName, out string pbsParam)
        {
            pbsName = DeviceList(bsDevType)[nIndex];
            pbsParam = string.Empty;
        }

        /// <summary>Chooses a device of a type; "" chooses none. A device not in the list can't be chosen.</summary>
        public void DeviceSet(string bsDevType, string bsName, string bsParam)
        {
            if (!string.IsNullOrEmpty(bsName) && Array.IndexOf(DeviceList(bsDevType), bsName) < 0)
            {
                throw new ArgumentException("There is no " + bsDevType + " device '" + bsName + "'.", nameof(bsName));
            }
            lock (Sync)
            {
                _devices[bsDevType] = new[] { bsName ?? string.Empty, bsParam ?? string.Empty };
            }
        }

        public void DeviceGet(string bsDevType, out string pbsName, out string pbsParam, out int pnIndex)
        {
            lock (Sync)
            {
                string[] device = _devices.TryGetValue(bsDevType, out string[] chosen) ? chosen : new[] { string.Empty, string.Empty };
                pbsName = device[0];
                pbsParam = device[1];
            }
            pnIndex = Array.IndexOf(DeviceList(bsDevType), pbsName);
        }

        /// <summary>Would show the property pages of the chosen device; there is no device that has any.</summary>
        public void DeviceShowProps(string bsDevType, string bsPropsType, long hWnd)
        {
            throw new InvalidOperationException("There is no " + bsDevType + " device with property pages.");
        }

        #endregion

        #region Plugins

        /// <summary>Would run the plugin on the object's frames; with no video there is nothing for it to do.</summary>
        public void PluginsAdd(object pPlugin, int nUsage)
        {
        }

        public void PluginsRemove(object pPlugin)
        {
        }

        #endregion

        #region Frames

        /// <summary>The position (seconds) the frames of this object show.</summary>
        protected virtual double FramePosition => 0.0;

        /// <summary>The video format of this object's frames: its output (else input) format, blanks filled from the default.</summary>
        private M_VID_PROPS FrameVideoProps()
        {
            M_VID_PROPS props;
            lock (Sync)
            {
                if (!_videoFormats.TryGetValue(eMFormatType.eMFT_Output, out props) && !_videoFormats.TryGetValue(eMFormatType.eMFT_Input, out props))
                {
                    props = DefaultVideo;
                }
            }
            if (props.nWidth <= 0 || props.nHeight == 0)
            {
                props.nWidth = DefaultVideo.nWidth;
                props.nHeight = DefaultVideo.nHeight;
            }
            if (props.dblRate <= 0)
            {
                props.dblRate = DefaultVideo.dblRate;
            }
            props.fccType = eMFCC.eMFCC_ARGB32;
            props.nRowBytes = props.nWidth * 4;
            return props;
        }

        /// <summary>A frame of this object showing the given position (seconds).</summary>
        protected MFrame MakeFrame(double position)
        {
            M_AUD_PROPS audio;
            lock (Sync)
            {
                if (!_audioFormats.TryGetValue(eMFormatType.eMFT_Output, out audio) && !_audioFormats.TryGetValue(eMFormatType.eMFT_Input, out audio))
                {
                    audio = DefaultAudio;
                }
            }
            return new MFrameClass(FrameVideoProps(), audio, position);
        }

        /// <summary>The frame the object shows now.</summary>
        public void ObjectFrameGet(out MFrame ppFrame, string bsChannel)
        {
            ppFrame = MakeFrame(FramePosition);
        }

        /// <summary>Waits for the object's next frame (at its frame rate) and hands it out; the cookie numbers the frames.</summary>
        public void SourceFrameGetEx(ref long pnCookie, int nTimeoutMs, ref MFrame ppFrame, int nFlags)
        {
            double period = 1.0 / FrameVideoProps().dblRate;
            double now = Clock.Elapsed.TotalSeconds;
            long next = (long)Math.Floor(now / period) + 1;
            Thread.Sleep(Math.Max(0, (int)Math.Ceiling((next * period - now) * 1000.0)));
            pnCookie = next;
            ppFrame = MakeFrame(FramePosition);
        }

        #endregion

        #region Persistence

        public void PersistSaveToString(string bsNode, out string pbsXml, string bsProps)
        {
            pbsXml = Save().ToString();
        }

        public void PersistSaveToFile(string bsNode, string bsPath, string bsProps)
        {
            Save().Save(bsPath);
        }

        /// <summary>Loads what PersistSaveToString/PersistSaveToFile saved: from XML text or from a file of that name.</summary>
        public void PersistLoad(string bsNode, string bsXmlOrPath, string bsProps)
        {
            Read(bsXmlOrPath.TrimStart().StartsWith("<", StringComparison.Ordinal)
                ? XElement.Parse(bsXmlOrPath)
                : XElement.Load(bsXmlOrPath));
        }

        private XElement Save()
        {
            var xml = new XElement(GetType().Name);
            Write(xml);
            return xml;
        }

        /// <summary>Writes the object into its element of the saved XML; Read reads it back.</summary>
        protected virtual void Write(XElement xml)
        {
            SaveState(xml);
        }

        protected virtual void Read(XElement xml)
        {
            LoadState(xml);
        }

        /// <summary>Writes props and chosen devices; the object keeps its own name when it loads them.</summary>
        internal void SaveState(XElement xml)
        {
            foreach (KeyValuePair<string, string> prop in _props.ToList())
            {
                xml.Add(new XElement("prop", new XAttribute("name", prop.Key), new XAttribute("value", prop.Value)));
            }
            lock (Sync)
            {
                foreach (KeyValuePair<string, string[]> device in _devices)
                {
                    xml.Add(new XElement("device", new XAttribute("type", device.Key), new XAttribute("name", device.Value[0]), new XAttribute("param", device.Value[1])));
                }
            }
        }

        internal void LoadState(XElement xml)
        {
            lock (Sync)
            {
                _devices.Clear();
            }
            _props.Clear();
            foreach (XElement prop in xml.Elements("prop"))
            {
                PropsSet((string)prop.Attribute("name"), (string)prop.Attribute("value"));
            }
            foreach (XElement device in xml.Elements("device"))
            {
                DeviceSet((string)device.Attribute("type"), (string)device.Attribute("name"), (string)device.Attribute("param"));
            }
        }

        internal static string ToXmlNumber(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        internal static double FromXmlNumber(XAttribute attribute)
        {
            return attribute == null ? 0.0 : double.Parse(attribute.Value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
