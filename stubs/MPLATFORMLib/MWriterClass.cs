// Stand-in for MPLATFORMLib.MWriterClass, the writer (capture/encoder) object of the Medialooks MPlatform SDK.
// It keeps its destination name and configuration (format, video codec, audio codec and their attributes)
// and runs its scheduler ("start"/"stop" at a date and time). It has no encoders, so it offers no formats
// or codecs to choose from and writes no file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace MPLATFORMLib
{
    public class MWriterClass : MObjectBase
    {
        /// <summary>The config types and the prefix of their entries in a configuration string.</summary>
        private static readonly string[][] ConfigTypes =
        {
            new[] { "format", "format", "" },
            new[] { "format::video", "video::codec", "video::" },
            new[] { "format::audio", "audio::codec", "audio::" }
        };

        private readonly Dictionary<string, string> _configValues = new Dictionary<string, string>();
        private readonly Dictionary<string, MAttributes> _configAttributes = new Dictionary<string, MAttributes>();
        private readonly List<KeyValuePair<DateTime, ItemObject>> _tasks = new List<KeyValuePair<DateTime, ItemObject>>();
        private string _writerName = string.Empty;
        private Timer _scheduler;

        #region Name and configuration

        /// <summary>Sets the destination and, unless empty, the configuration ("format='..' video::codec='..' name='..' ...").</summary>
        public void WriterNameSet(string bsName, string bsConfig)
        {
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

        /// <summary>The formats (or codecs) to choose from: there are no encoders, so none.</summary>
        public void ConfigGetCount(string bsType, out int pnCount)
        {
            pnCount = 0;
        }

        public void ConfigGetByIndex(string bsType, int nIndex, ref string pbsValue)
        {
            throw new ArgumentOutOfRangeException(nameof(nIndex), nIndex, "There are no " + bsType + " entries to choose from.");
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

        // The writer writes no file, so holding writing back (WriterSkip), leaving out video or audio (EnableAV)
        // and generating timestamps (EnablePTSGeneration) have nothing to act on.

        /// <summary>1: skip (hold) writing, 0: write.</summary>
        public void WriterSkip(int bSkip)
        {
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
                if (command == "start")
                {
                    ObjectStart(target);
                }
                else if (command == "stop")
                {
                    ObjectClose();
                }
            }
        }

        #endregion
    }
}
