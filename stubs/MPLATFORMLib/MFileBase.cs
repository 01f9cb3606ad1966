// Stand-in for the file side of the Medialooks MPlatform objects (MPLATFORMLib) that play media:
// the file name, in/out points, position, rate and play/pause/stop. No media is decoded: the duration,
// video size, audio format and numbers of video and audio tracks of a file are read from it with TagLib (or the
// seconds of a writer's record); while the object runs, its position moves on with the clock at its rate (worked
// out when it is asked for; no thread of its own).
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace MPLATFORMLib
{
    public abstract class MFileBase : MObjectBase, IMFile
    {
        private string _path = string.Empty;
        private double _in;
        private double _out;
        private double _pos;
        private double _rate = 1.0;
        private double _since;

        /// <summary>Length of the media in seconds; 0 when unknown.</summary>
        protected virtual double Duration => FileDuration;

        /// <summary>Length of the file in seconds as read from it; 0 when nothing was read.</summary>
        protected double FileDuration { get; private set; }

        /// <summary>Whether the object plays one media file (not a playlist or a live source), which ReadFile reads.</summary>
        protected virtual bool PlaysFile => true;

        protected override double FramePosition => PositionNow;

        /// <summary>The position as last worked out (seconds).</summary>
        internal double Position
        {
            get => _pos;
            set => _pos = value;
        }

        /// <summary>Seconds of media played since the position was last worked out: the clock time while running, times the rate.</summary>
        protected double Played => State == eMState.eMS_Running ? (Clock.Elapsed.TotalSeconds - _since) * _rate : 0.0;

        /// <summary>The position now, kept within the file (from 0 to its end, when that is known).</summary>
        private double PositionNow
        {
            get
            {
                double pos = Math.Max(0.0, _pos + Played);
                return PlayTime > 0 ? Math.Min(pos, _in + PlayTime) : pos;
            }
        }

        /// <summary>Works out the position now and counts the time played from here on.</summary>
        internal virtual void Advance()
        {
            lock (Sync)
            {
                _pos = PositionNow;
                Restart();
            }
        }

        /// <summary>Counts the time played from now on.</summary>
        protected void Restart()
        {
            _since = Clock.Elapsed.TotalSeconds;
        }

        internal double InPoint => _in;

        /// <summary>Seconds the object plays: from in to out, or to its end when no out point is set.</summary>
        internal double PlayTime => _out > _in ? _out - _in : System.Math.Max(0.0, Duration - _in);

        /// <summary>Opens a file (its props as "name=value" pairs); the object is then stopped.</summary>
        public void FileNameSet(string bsPath, string bsProps)
        {
            _path = bsPath ?? string.Empty;
            PropsSetFromString(bsProps);
            State = eMState.eMS_Stopped;
            ReadFile();
        }

        /// <summary>Reads the file's duration, video size and audio format (its input formats) and the props
        /// file::info::duration (seconds), file::info::video_tracks and file::info::audio_tracks (its streams) with TagLib; when TagLib can't read it,
        /// the seconds of a writer's record (MWriterClass) and empty formats, else nothing (0).</summary>
        private void ReadFile()
        {
            if (!PlaysFile)
            {
                return;
            }
            var video = new M_VID_PROPS();
            var audio = new M_AUD_PROPS();
            try
            {
                using (TagLib.File file = TagLib.File.Create(_path))
                {
                    FileDuration = file.Properties.Duration.TotalSeconds;
                    video.nWidth = file.Properties.VideoWidth;
                    video.nHeight = file.Properties.VideoHeight;
                    audio.nChannels = file.Properties.AudioChannels;
                    audio.nSamplesPerSec = file.Properties.AudioSampleRate;
                    audio.nBitsPerSample = file.Properties.BitsPerSample;
                    PropsSet("file::info::duration", FileDuration.ToString(CultureInfo.InvariantCulture));
                    PropsSet("file::info::video_tracks", Streams(file, TagLib.MediaTypes.Video));
                    PropsSet("file::info::audio_tracks", Streams(file, TagLib.MediaTypes.Audio));
                }
            }
            catch (Exception)
            {
                FileDuration = MWriterClass.RecordSeconds(_path);
            }
            FormatVideoSet(eMFormatType.eMFT_Input, ref video);
            FormatAudioSet(eMFormatType.eMFT_Input, ref audio);
        }

        /// <summary>The number of the file's streams of a media type.</summary>
        private static string Streams(TagLib.File file, TagLib.MediaTypes type)
        {
            return file.Properties.Codecs.Count(codec => codec != null && (codec.MediaTypes & type) != 0).ToString(CultureInfo.InvariantCulture);
        }

        public void FileNameGet(out string pbsPath)
        {
            pbsPath = _path;
        }

        public void FileInOutSet(double dblIn, double dblOut)
        {
            _in = dblIn;
            _out = dblOut;
        }

        public void FileInOutGet(out double pdblIn, out double pdblOut, out double pdblDuration)
        {
            pdblIn = _in;
            pdblOut = _out;
            pdblDuration = Duration;
        }

        public void FilePosSet(double dblPos, double dblTime)
        {
            Advance();
            _pos = dblPos;
        }

        public void FilePosGet(out double pdblPos)
        {
            Advance();
            pdblPos = _pos;
        }

        public void FileRateSet(double dblRate)
        {
            Advance();
            _rate = dblRate;
        }

        public void FileRateGet(out double pdblRate)
        {
            pdblRate = _rate;
        }

        /// <summary>Starts the object: it plays on from where it is.</summary>
        public override void ObjectStart(object pSource)
        {
            Advance();
            base.ObjectStart(pSource);
        }

        public void FilePlayStart()
        {
            Advance();
            State = eMState.eMS_Running;
        }

        /// <summary>Pauses: the position holds where it is.</summary>
        public void FilePlayPause(double dblTime)
        {
            Advance();
            State = eMState.eMS_Paused;
        }

        public virtual void FilePlayStop(double dblTime)
        {
            Advance();
            State = eMState.eMS_Stopped;
        }

        /// <summary>The frame at a position of the file.</summary>
        public void FileFrameGet(double dblPos, double dblTime, out MFrame ppFrame)
        {
            ppFrame = MakeFrame(dblPos);
        }

        /// <summary>Writes path, in/out and position beside name, props and devices.</summary>
        internal void SaveFile(XElement xml)
        {
            SaveState(xml);
            xml.SetAttributeValue("path", _path);
            xml.SetAttributeValue("in", ToXmlNumber(_in));
            xml.SetAttributeValue("out", ToXmlNumber(_out));
            xml.SetAttributeValue("pos", ToXmlNumber(_pos));
        }

        internal void LoadFile(XElement xml)
        {
            LoadState(xml);
            _path = (string)xml.Attribute("path") ?? string.Empty;
            _in = FromXmlNumber(xml.Attribute("in"));
            _out = FromXmlNumber(xml.Attribute("out"));
            _pos = FromXmlNumber(xml.Attribute("pos"));
            ReadFile();
        }
    }
}
