using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Tools;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// A share of a disk that records one stream, continuously on a weekly schedule or around an
    /// event. Its XML form is the ContinuousRecording or EventRecording element that
    /// Recording.WriteXml writes; there it holds a percentage of its disk, in the registry a size.
    /// </summary>
    public class Storage : IVwEntity, IEquatable<Storage>, IComparable<Storage>
    {
        private IVwEntity parent;
        private StorageType storageType = StorageType.CONTINUOUS;
        private long size;
        private double? percentage;
        private int timeLength;
        private string eventName = string.Empty;
        private int preDuration;
        private int postDuration;
        private string streamIdentifier = string.Empty;
        private StreamSource recordedStream;
        private SlaveStream slaveStream;
        private StorageSchedule schedule = new StorageSchedule();

        public Storage()
        {
        }

        /// <summary>
        /// Reads a recording element. The node may be the element itself or, as Recording.ReadXml
        /// hands it, a node of the same name that holds the element.
        /// </summary>
        public Storage(XmlNode configuration)
        {
            storageType = (StorageType)EnumDescription.Parse(typeof(StorageType), configuration.Name);
            streamIdentifier = ReadValue(configuration, "Stream");
            if (storageType == StorageType.CONTINUOUS)
            {
                foreach (Week day in Enum.GetValues(typeof(Week)))
                {
                    schedule.DaySchedule[day] = ReadValue(configuration, day.GetValue());
                }
            }
            else
            {
                eventName = ReadValue(configuration, "RecordOnEvent");
                preDuration = int.Parse(ReadValue(configuration, "PreAlarmDuration"), CultureInfo.InvariantCulture);
                postDuration = int.Parse(ReadValue(configuration, "PostAlarmDuration"), CultureInfo.InvariantCulture);
            }
            string share = ReadValue(configuration, "Percentage");
            if (share != null)
            {
                percentage = double.Parse(share, CultureInfo.InvariantCulture);
            }
            string time = ReadValue(configuration, "TimeLength");
            if (time != null)
            {
                timeLength = int.Parse(time, CultureInfo.InvariantCulture);
            }
        }

        #region Properties

        /// <summary>
        /// The disk space this storage is part of.
        /// </summary>
        public IVwEntity Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public StorageType StorageType
        {
            get { return storageType; }
            set { storageType = value; }
        }

        /// <summary>
        /// A storage read from XML takes its percentage of its disk's Size once it has a disk;
        /// setting a size drops the percentage.
        /// </summary>
        public long Size
        {
            get
            {
                if (percentage.HasValue && parent is DiskSpace)
                {
                    return (long)Math.Round(percentage.Value * ((DiskSpace)parent).Size / 100);
                }
                return size;
            }
            set
            {
                size = value;
                percentage = null;
            }
        }

        public string EventName
        {
            get { return eventName; }
            set { eventName = value; }
        }

        public int PreDuration
        {
            get { return preDuration; }
            set { preDuration = value; }
        }

        public int PostDuration
        {
            get { return postDuration; }
            set { postDuration = value; }
        }

        /// <summary>
        /// "Primary", "Alternate", or either followed by "Decimated_" and the slave index.
        /// </summary>
        public string StreamIdentifier
        {
            get { return streamIdentifier; }
            set { streamIdentifier = value; }
        }

        public StreamSource RecordedStream
        {
            get { return recordedStream; }
            set { recordedStream = value; }
        }

        /// <summary>
        /// The slave of RecordedStream that is recorded, or null when the stream itself is.
        /// </summary>
        public SlaveStream SlaveStream
        {
            get { return slaveStream; }
            set { slaveStream = value; }
        }

        public StorageSchedule Schedule
        {
            get { return schedule; }
            set { schedule = value; }
        }

        /// <summary>
        /// Recording time of the stream for this size; before the stream is linked, the time read
        /// from XML.
        /// </summary>
        public int TimeLength
        {
            get
            {
                if (recordedStream == null)
                {
                    return timeLength;
                }
                return recordedStream.GetTimeLength((int)Size);
            }
        }

        #endregion

        #region IVwEntity Members

        public void RebuildHierarchy()
        {
            schedule.Parent = this;
        }

        /// <summary>
        /// Writes "Sources\&lt;source id&gt;\Storage\&lt;id&gt;" of the Storage Manager node given
        /// and, for an event storage, its PREPOST action under "Events\&lt;event&gt;\&lt;source
        /// id&gt;". The source id is the stream's Sources id, the id the storage's place on its
        /// disk, counted from 1.
        /// </summary>
        public void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            try
            {
                DiskSpace diskSpace = (DiskSpace)Parent;
                string sourceId = recordedStream.GetSourceId(slaveStream).ToString();
                string id = (diskSpace.Storages.IndexOf(this) + 1).ToString();

                VWRegistryNode storageNode = inRegistryNode.AddSubNode("Sources").AddSubNode(sourceId).AddSubNode("Storage").AddSubNode(id);
                storageNode.AddSubKey("StorageSpaceId", diskSpace.AliasName);
                storageNode.AddSubKey("SessionName", recordedStream.GetSessionName(slaveStream));
                storageNode.AddSubKey("Id", id);
                storageNode.AddSubKey("Size", (int)Size);
                if (storageType == StorageType.CONTINUOUS)
                {
                    VWRegistryNode scheduleNode = storageNode.AddSubNode("Schedule");
                    foreach (KeyValuePair<Week, string> day in schedule.DaySchedule)
                    {
                        scheduleNode.AddSubKey(day.Key.GetValue(), day.Value);
                    }
                }
                else
                {
                    VWRegistryNode actionNode = inRegistryNode.AddSubNode("Events").AddSubNode(eventName).AddSubNode(sourceId).AddSubNode(id);
                    actionNode.AddSubKey("ActionType", "PREPOST");
                    actionNode.AddSubKey("StorageId", id);
                    actionNode.AddSubKey("PrepostPre", preDuration);
                    actionNode.AddSubKey("PrepostPost", postDuration);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Registry serialization of Storage", e);
            }
        }

        /// <summary>
        /// Reads the storage entry as continuous; DiskSpace turns it into an event storage from
        /// its PREPOST action.
        /// </summary>
        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            Size = inRegistryNode.SubKeys["Size"].KeyValueInt;
            storageType = StorageType.CONTINUOUS;
            if (inRegistryNode.SubNodes.ContainsKey("Schedule"))
            {
                foreach (KeyValuePair<string, VWRegistryKey> day in inRegistryNode.SubNodes["Schedule"].SubKeys)
                {
                    schedule.DaySchedule[(Week)EnumDescription.Parse(typeof(Week), day.Key)] = day.Value.KeyValueStr;
                }
            }
        }

        #endregion

        private static string ReadValue(XmlNode configuration, string name)
        {
            XmlNode node = configuration.SelectSingleNode("descendant::" + name);
            if (node == null)
            {
                return null;
            }
            return node.InnerText;
        }

        #region IEquatable<Storage> Members

        public static bool operator ==(Storage firstArg, Storage secondArg)
        {
            if (ReferenceEquals(firstArg, secondArg)) { return true; }

            if (ReferenceEquals(firstArg, null)) { return false; }
            if (ReferenceEquals(secondArg, null)) { return false; }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(Storage firstArg, Storage secondArg)
        {
            return !(firstArg == secondArg);
        }

        /// <summary>
        /// Compares what a recording configures; the links to disk and streams and the derived
        /// time length take no part.
        /// </summary>
        public bool Equals(Storage other)
        {
            if (StorageType == other.StorageType &&
                StreamIdentifier == other.StreamIdentifier &&
                Size == other.Size &&
                EventName == other.EventName &&
                PreDuration == other.PreDuration &&
                PostDuration == other.PostDuration &&
                Schedule == other.Schedule)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Storage)) { return false; }

            return Equals(obj as Storage);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 11;
                hash = hash * 17 + StorageType.GetHashCode();
                hash = hash * 17 + StreamIdentifier.GetHashCode();
                hash = hash * 17 + Size.GetHashCode();
                hash = hash * 17 + EventName.GetHashCode();
                hash = hash * 17 + PreDuration.GetHashCode();
                hash = hash * 17 + PostDuration.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Orders by stream, then type, event and size, so equal lists sort alike.
        /// </summary>
        public int CompareTo(Storage other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            int result = string.CompareOrdinal(StreamIdentifier, other.StreamIdentifier);
            if (result == 0)
            {
                result = StorageType.CompareTo(other.StorageType);
            }
            if (result == 0)
            {
                result = string.CompareOrdinal(EventName, other.EventName);
            }
            if (result == 0)
            {
                result = Size.CompareTo(other.Size);
            }
            return result;
        }

        #endregion
    }
}
