// Stand-in for MPLATFORMLib.MWriterClass, the writer (capture/encoder) object of the Medialooks MPlatform SDK.
// It keeps its destination name and configuration (format, video codec, audio codec and their attributes)
// and runs its scheduler ("start"/"stop" at a date and time). It has no encoders: it offers one format with
// one video and one audio codec, the stand-in's record, and writes to its file, instead of encoded media, a
// record of what it would have encoded (<writer-record config="..." seconds="..."/>), which file objects read back.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace MPLATFORMLib
{
    public class MWriterClass : MObjectBase
    {
        /// <summary>The config types, the prefix of their entries in a configuration string and the one entry offered.</summary>
        private static readonly string[][] ConfigTypes =
        {
            new[] { "format", "format", "", "record" },
            new[] { "format::video", "video::codec", "video::", "record_video" },
            new[] { "format::audio", "audio::codec", "audio::", "record_audio" }
        };

        /// <summary>Time the writer has run, pauses left out; the current file began at _fileStart of it.</summary>
        private readonly Stopwatch _written = new Stopwatch();
        private double _fileStart;

        private readonly Dictionary<string, string> _configValues = new Dictionary<string, string>();
        private readonly Dictionary<string, MAttributes> _configAttributes = new Dictionary<string, MAttributes>();
        private readonly List<KeyValuePair<DateTime, ItemObject>> _tasks = new List<KeyValuePair<DateTime, ItemObject>>();
        private string _writerName = string.Empty;
        private Timer _scheduler;

        #region Name and configuration

        /// <summary>Sets the destination and, unless empty, the configuration ("format='..' video::codec='..' name='..' ...").
        /// A writer that runs closes its file and goes on with the new one ("": with none).</summary>
        public void WriterNameSet(string bsName, string bsConfig)
        {
            CloseFile();
            _writerName = bsName ?? string.Empty;
            foreach (KeyValuePair<string, string> pair in MAttributes.Pairs(bsConfig))
            {
                string name = pair.Key;
                string value = pair.Value;
                string[] type = ConfigTypes.FirstOrDefault(t => t[1] == name);
                if (type != null)
                {
                    ConfigSet(type[0], value, out IMAttributes _);
                }
                else
                {
                    type = ConfigTypes.Last(t => name.StartsWith(t[2], StringComparison.Ordinal));
                    Attributes(type[0]).AttributesStringSet(name.Substring(type[2].Length), value);
                }
            }
            if (Writing)
            {
                OpenFile();
            }
        }

        public void WriterNameGet(out string pbsName)
        {
            pbsName = _writerName;
        }

        private MAttributes Attributes(string configType)
        {
            lock (Sync)
            {
                if (!_configAttributes.TryGetValue(configType, out MAttributes attributes))
                {
                    attributes = new MAttributes();
                    _configAttributes[configType] = attributes;
                }
                return attributes;
            }
        }

        /// <summary>Chooses the format (or codec) of a config type; a new choice starts with no attributes.</summary>
        public void ConfigSet(string bsType, string bsValue, out IMAttributes ppAttributes)
        {
            lock (Sync)
            {
                if (!_configValues.TryGetValue(bsType, out string old) || old != bsValue)
                {
                    _configAttributes.Remove(bsType);
                }
                _configValues[bsType] = bsValue ?? string.Empty;
            }
            ppAttributes = Attributes(bsType);
        }

        /// <summary>The chosen format (or codec) of a config type (null: none) and its attributes.</summary>
        public void ConfigGet(string bsType, out string pbsValue, out IMAttributes ppAttributes)
        {
            lock (Sync)
            {
                _configValues.TryGetValue(bsType, out pbsValue);
            }
            ppAttributes = Attributes(bsType);
        }

        /// <summary>The formats (or codecs) to choose from: the one of the record.</summary>
        public void ConfigGetCount(string bsType, out int pnCount)
        {
            pnCount = 1;
        }

        public void ConfigGetByIndex(string bsType, int nIndex, ref string pbsValue)
        {
            pbsValue = ConfigTypes.First(type => type[0] == bsType)[3];
        }

        /// <summary>The whole configuration as a string that WriterNameSet takes back.</summary>
        public void ConfigGetAll(int nFlags, out string pbsConfig)
        {
            var text = new StringBuilder();
            foreach (string[] type in ConfigTypes)
            {
                string value;
                lock (Sync)
                {
                    _configValues.TryGetValue(type[0], out value);
                }
                if (value != null)
                {
                    text.Append(' ').Append(type[1]).Append("='").Append(value).Append('\'');
                }
                foreach (KeyValuePair<string, string> attribute in Attributes(type[0]).ToList())
                {
                    text.Append(' ').Append(type[2]).Append(attribute.Key).Append("='").Append(attribute.Value).Append('\'');
                }
            }
            pbsConfig = text.ToString().Trim();
        }

        #endregion

        #region Writing

        // The writer encodes nothing, so leaving out video or audio (EnableAV) and generating timestamps
        // (EnablePTSGeneration) have nothing to act on.

        /// <summary>Seconds written to the current file: the time it has run, pauses left out.</summary>
        private double Seconds => _written.Elapsed.TotalSeconds - _fileStart;

        /// <summary>Whether the writer writes: it runs or is paused.</summary>
        private bool Writing => State == eMState.eMS_Running || State == eMState.eMS_Paused;

        /// <summary>Starts writing the source to the file WriterNameSet gave, or goes on after a pause.</summary>
        public override void ObjectStart(object pSource)
        {
            if (!Writing)
            {
                OpenFile();
            }
            _written.Start();
            base.ObjectStart(pSource);
        }

        /// <summary>Pauses a running writer (the program's pause button calls it with 0); ObjectStart goes on.</summary>
        public void WriterSkip(int bSkip)
        {
            if (State == eMState.eMS_Running)
            {
                _written.Stop();
                State = eMState.eMS_Paused;
            }
        }

        /// <summary>Stops writing and closes the file.</summary>
        public override void ObjectClose()
        {
            CloseFile();
            _written.Stop();
            base.ObjectClose();
        }

        /// <summary>The state; a running writer that has reached its "max_duration" (seconds, as the program writes them; 0: none) closes first.</summary>
        public override void ObjectStateGet(out eMState peState)
        {
            PropsGet("max_duration", out string max);
            if (State == eMState.eMS_Running && double.TryParse(max, out double seconds) && seconds > 0 && Seconds >= seconds)
            {
                _fileStart += Seconds - seconds; // the file ends at the limit
                ObjectClose();
            }
            base.ObjectStateGet(out peState);
        }

        /// <summary>Begins a file: it is written at once, as the record of no seconds.</summary>
        private void OpenFile()
        {
            _fileStart = _written.Elapsed.TotalSeconds;
            WriteRecord();
        }

        /// <summary>Closes the file being written, if any: writes its record and raises "file-close-info" with its name and seconds.</summary>
        private void CloseFile()
        {
            string seconds = Writing ? WriteRecord() : null;
            if (seconds != null)
            {
                RaiseEvent("file-close-info", "file='" + _writerName + "' video_time='" + seconds + "'", null);
            }
        }

        /// <summary>Writes to the file, if there is one, the record of what an encoder would have written to it:
        /// the configuration and the seconds written. Gives those seconds; null with no file.</summary>
        private string WriteRecord()
        {
            if (_writerName.Length == 0)
            {
                return null;
            }
            string seconds = Seconds.ToString("0.###", CultureInfo.InvariantCulture);
            ConfigGetAll(0, out string config);
            new XElement("writer-record", new XAttribute("config", config), new XAttribute("seconds", seconds)).Save(_writerName);
            return seconds;
        }

        /// <summary>The seconds of a writer's record; 0 for a file that is none.</summary>
        internal static double RecordSeconds(string path)
        {
            try
            {
                return (double?)XElement.Load(path).Attribute("seconds") ?? 0.0;
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        public void EnableAV(int bVideo, int bAudio)
        {
        }

        public void EnablePTSGeneration(int bEnable)
        {
        }

        #endregion

        #region Scheduler

        /// <summary>Adds a command ("start" with a source, or "stop") to run at a date and time; gives back the task.</summary>
        public void SchedulerCommandAdd(ref M_DATETIME pdtTime, string bsCommand, string bsParam, object pTarget, ref MItem ppTask)
        {
            var task = new ItemObject(null, eMItemType.eMPIT_Command);
            task.ItemCommandSet(bsCommand, bsParam, pTarget);
            var time = new DateTime(pdtTime.nYear, pdtTime.nMonth, pdtTime.nDay, pdtTime.nHour, pdtTime.nMinute, pdtTime.nSecond, pdtTime.nMilliseconds);
            lock (Sync)
            {
                _tasks.Add(new KeyValuePair<DateTime, ItemObject>(time, task));
                if (_scheduler == null)
                {
                    _scheduler = new Timer(RunDueTasks, null, 1000, 1000);
                }
            }
            ppTask = task;
        }

        public void SchedulerGetCount(ref int pnCount)
        {
            lock (Sync)
            {
                pnCount = _tasks.Count;
            }
        }

        public void SchedulerGetByIndex(int nIndex, ref M_DATETIME pdtTime, ref string pbsCommand, ref MItem ppTask)
        {
            KeyValuePair<DateTime, ItemObject> task;
            lock (Sync)
            {
                task = _tasks[nIndex];
            }
            pdtTime = new M_DATETIME
            {
                nYear = task.Key.Year,
                nMonth = task.Key.Month,
                nDay = task.Key.Day,
                nHour = task.Key.Hour,
                nMinute = task.Key.Minute,
                nSecond = task.Key.Second,
                nMilliseconds = task.Key.Millisecond
            };
            task.Value.ItemCommandGet(out pbsCommand, out string _, out object _);
            ppTask = task.Value;
        }

        public void SchedulerRemove(MItem pTask)
        {
            lock (Sync)
            {
                _tasks.RemoveAll(task => task.Value == pTask);
            }
        }

        /// <summary>Runs the tasks whose time has come: "start" starts writing from the task's source, "stop" closes the writer.</summary>
        private void RunDueTasks(object state)
        {
            List<ItemObject> due;
            lock (Sync)
            {
                due = _tasks.Where(task => task.Key <= DateTime.Now).Select(task => task.Value).ToList();
                _tasks.RemoveAll(task => due.Contains(task.Value));
            }
            foreach (ItemObject task in due)
            {
                task.ItemCommandGet(out string command, out string _, out object target);
                try
                {
                    if (command == "start")
                    {
                        ObjectStart(target);
                    }
                    else if (command == "stop")
                    {
                        ObjectClose();
                    }
                }
                catch (Exception)
                {
                    State = eMState.eMS_Error; // the file could not be written; on this thread no caller would catch it
                }
            }
        }

        #endregion
    }
}
