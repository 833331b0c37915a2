/*
 * Models one device's disk: its size, the storages carved from it, and the stream sources that
 * record to it. SerializeRegistry writes a disk record under Aliases, then has each storage write
 * itself into the same parent node. DeserializeRegistry reads the size back and rebuilds Sources
 * and storages from the Sources section. It then marks storages as event storages from the Events
 * section. Deserialization matches entries against Name, so Name must be set first, and
 * serialization casts Parent to Device. GetContinousPercentage works from Sources, which
 * DeserializeRegistry fills, not from the Storages list.
 */
using System;
using System.Collections.Generic;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Tools;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml;

namespace UltraViewEVP.Vos
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DiskSpace : IVwEntity, IEquatable<DiskSpace>
    {
        /// <summary>
        /// Flat list of every storage on this disk; after deserialization each one also sits in its
        /// source's Storages dictionary.
        /// </summary>
        private List<Storage> storages = new List<Storage>();
        [XmlIgnore]
        public Dictionary<int, StreamSource> Sources = new Dictionary<int, StreamSource>();
        private IVwEntity parent;
        /// <summary>
        /// Disk size, written to and read from the TotalSpaceMb key.
        /// </summary>
        private long size;
        private string name;

        #region XML Serialized

        [XmlElement("Size")]
        public long Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        #endregion

        #region Non Serialized

        [XmlIgnore]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        [XmlIgnore]
        public List<Storage> Storages
        {
            get
            {
                return storages;
            }
            set
            {
                storages = value;
            }
        }

        #endregion

        /// <summary>
        /// Both overloads point the storage's Parent back at this disk before adding it to the
        /// list.
        /// </summary>
        public Storage AddStorage(XmlNode configuration)
        {
            Storage storage = new Storage(configuration);
            storage.Parent = this;
            storages.Add(storage);
            return storage;
        }

        public Storage AddStorage(Storage storage)
        {
            storage.Parent = this;
            storages.Add(storage);
            return storage;
        }

        /// <summary>
        /// Sums the sizes of CONTINUOUS storages across all sources and expresses them as a
        /// percentage of Size. For example, storages of 250 and 150 on a disk of 1000 give 400 *
        /// 100 / 1000 = 40.0. The product is formed in long before the double division, so a Size
        /// of 0 yields infinity or NaN.
        /// </summary>
        public double GetContinousPercentage()
        {
            long totalContinousSpace = 0;
            foreach (StreamSource stream in Sources.Values)
            {
                foreach (Storage storage in stream.Storages.Values)
                {
                    if (storage.StorageType == StorageType.CONTINUOUS)
                    {
                        totalContinousSpace = totalContinousSpace + storage.Size;
                    }
                }
            }
            return (double)(totalContinousSpace * 100) / Size; 
        }

        /// <summary>
        /// The alias key the disk is written under, which its storages name as StorageSpaceId.
        /// </summary>
        internal string AliasName
        {
            get
            {
                // With a device named CAM1 this gives CAM1_DISK.
                return ((Device)this.Parent).General.Name + "_DISK";
            }
        }

        #region IVwEntity Members

        [XmlIgnore]
        public IVwEntity Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        /// <summary>
        /// Relinks every storage to this disk and lets each one rebuild its own children; Parent is
        /// not part of the XML, so the links are restored this way.
        /// </summary>
        public void RebuildHierarchy()
        {
            foreach (IVwEntity storage in storages)
            {
                storage.Parent = this;
                storage.RebuildHierarchy();
            }
        }

        public void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            try
            {
                // Each call adds an Aliases sub-node to the given node, with this disk's record
                // beneath it.
                VWRegistryNode diskRegistryNode = inRegistryNode.AddSubNode("Aliases");
                VWRegistryNode diskRecord = diskRegistryNode.AddSubNode(AliasName);

                diskRecord.AddSubKey("HostId", ((Device)Parent).General.Name);
                diskRecord.AddSubKey("Path", "d:\\");
                // The threshold comes from the VWSystem defaults, not from this object.
                diskRecord.AddSubKey("SpaceThresholdPercentage", Int32.Parse(VWRegistry.GetDefault(VWRegistry.Section.VWSystem, "SpaceThresholdPercentage")));
                // Size is cast to int to fit the registry key.
                diskRecord.AddSubKey("TotalSpaceMb", (int)Size);
                diskRecord.AddSubKey("UploadPath", string.Empty);

                // Storages are written into the given node itself, beside Aliases, not inside the
                // disk record.
                foreach (IVwEntity storage in storages)
                {
                    storage.SerializeRegistry(inRegistryNode);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Registry serialization of Disk Space", ex);
            }
        }

        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            try
            {
                // Get disk size from Registry
                foreach (KeyValuePair<string, VWRegistryNode> diskSpaceEntry in inRegistryNode.SubNodes["Aliases"].SubNodes)
                {
                    // Alias entries are matched by key against Name; if none matches, size keeps
                    // its previous value.
                    if (name.CompareTo(diskSpaceEntry.Key) == 0)
                    {
                        size = diskSpaceEntry.Value.SubKeys["TotalSpaceMb"].KeyValueInt;
                        break;
                    }
                }

                //Build sources
                if (inRegistryNode.SubNodes.ContainsKey("Sources"))
                {
                    // Each sub-node key is a source id and must parse as an int.
                    foreach (KeyValuePair<string, VWRegistryNode> sourcesEntry in inRegistryNode.SubNodes["Sources"].SubNodes)
                    {
                        StreamSource stream = new StreamSource();
                        stream.SourceId = Int32.Parse(sourcesEntry.Key);
                        VWRegistryNode storageEntry = null;
                        // Finds the first storage of this source whose StorageSpaceId equals Name.
                        // A source with no storage on this disk is skipped entirely and never
                        // reaches Sources.
                        foreach (VWRegistryNode storageSpaceEntry in sourcesEntry.Value.SubNodes["Storage"].SubNodes.Values)
                        {
                            if(storageSpaceEntry.SubKeys["StorageSpaceId"].KeyValueStr.CompareTo(name) == 0)
                            {
                                storageEntry = storageSpaceEntry;
                                break;
                            }
                        }

                        if (storageEntry != null)
                        {
                            //Derermine if stream is main, alternate or low bandwidth
                            stream.IsAlternate = storageEntry.SubKeys["SessionName"].KeyValueStr.Contains(PostfixValues.AlternatePostfix);
                            // Low bandwidth covers session names that contain either the slave
                            // postfix or the low-bandwidth postfix.
                            stream.IsLowBandwidth = (storageEntry.SubKeys["SessionName"].KeyValueStr.Contains(PostfixValues.SlavePostfix) ||
                                                      storageEntry.SubKeys["SessionName"].KeyValueStr.Contains(PostfixValues.LowBandwidthPostfix));
                            if (stream.IsLowBandwidth)
                            {
                                stream.DecimatedIndex = 0;
                                int count = 0;
                                // Reads the number one separator character past the slave postfix
                                // and converts it from 1-based to 0-based, so a trailing 2 gives
                                // DecimatedIndex 1. When parsing fails, TryParse leaves count at 0
                                // and DecimatedIndex stays 0.
                                if (Int32.TryParse(storageEntry.SubKeys["SessionName"].KeyValueStr.Substring(storageEntry.SubKeys["SessionName"].KeyValueStr.IndexOf(PostfixValues.SlavePostfix) + PostfixValues.SlavePostfix.Length + 1), out count))
                                {
                                    stream.DecimatedIndex = count;
                                    stream.DecimatedIndex = stream.DecimatedIndex - 1; //In new config format we are starting with 1 but in old one we are starting with 0. 
                                }
                                else
                                {
                                    stream.DecimatedIndex = count;
                                }
                            }

                            //Build storage units
                            foreach (KeyValuePair<string, VWRegistryNode> storageEntryPair in sourcesEntry.Value.SubNodes["Storage"].SubNodes)
                            {
                                if (storageEntryPair.Value.SubKeys["StorageSpaceId"].KeyValueStr.CompareTo(name) == 0)
                                {
                                    Storage storage = new Storage();
                                    storage.DeserializeRegistry(storageEntryPair.Value);
                                    storages.Add(storage);

                                    stream.Storages.Add(Int32.Parse(storageEntryPair.Value.SubKeys["Id"].KeyValueStr), storage);
                                }
                            }
                            //Add stream to Disk's dictionary
                            Sources.Add(stream.SourceId, stream);
                        }
                    }
                }

                // Add Event type storages 
                if (inRegistryNode.SubNodes.ContainsKey("Events"))
                {
                    // Event entries nest event name, then source id, then storage entries. The
                    // source must already be in Sources from the step above, or the lookup throws.
                    foreach (KeyValuePair<string, VWRegistryNode> eventsEntry in inRegistryNode.SubNodes["Events"].SubNodes)
                    {
                        string eventName = eventsEntry.Key;
                        foreach (KeyValuePair<string, VWRegistryNode> sourceEvents in eventsEntry.Value.SubNodes)
                        {
                            StreamSource stream = Sources[Int32.Parse(sourceEvents.Key)];

                            foreach (KeyValuePair<string, VWRegistryNode> storageEntryPair in sourceEvents.Value.SubNodes)
                            {
                                // Only PREPOST actions turn a storage into an EVENT storage. For
                                // those, the event name and the pre and post durations are copied
                                // onto the storage named by StorageId, which must already exist in
                                // that source.
                                if (storageEntryPair.Value.SubKeys["ActionType"].KeyValueStr.CompareTo("PREPOST") == 0)
                                {
                                    stream.Storages[Int32.Parse(storageEntryPair.Value.SubKeys["StorageId"].KeyValueStr)].StorageType = StorageType.EVENT;
                                    stream.Storages[Int32.Parse(storageEntryPair.Value.SubKeys["StorageId"].KeyValueStr)].EventName = eventName;
                                    stream.Storages[Int32.Parse(storageEntryPair.Value.SubKeys["StorageId"].KeyValueStr)].PreDuration = storageEntryPair.Value.SubKeys["PrepostPre"].KeyValueInt;
                                    stream.Storages[Int32.Parse(storageEntryPair.Value.SubKeys["StorageId"].KeyValueStr)].PostDuration = storageEntryPair.Value.SubKeys["PrepostPost"].KeyValueInt;
                                }
                            }

                        }
                    }
                }



            }
            catch (Exception ex)
            {
                // Every failure is rethrown with the original as the inner exception, including
                // missing keys, unparsable ids and a Name left null.
                throw new Exception("Registry deserialization of Disk Space", ex);
            }
        }

        #endregion

        /// <summary>
        /// The reference check makes two nulls equal, and a single null is unequal before Equals is
        /// called.
        /// </summary>
        public static bool operator ==(DiskSpace firstArg, DiskSpace secondArg)
        {
            if (ReferenceEquals(firstArg, secondArg))
            {
                return true;
            }

            if (ReferenceEquals(firstArg, null))
            {
                return false;
            }

            if (ReferenceEquals(secondArg, null))
            {
                return false;
            }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(DiskSpace firstArg, DiskSpace secondArg)
        {
            return !(firstArg == secondArg);
        }

        /// <summary>
        /// Disks are equal when their Size matches; Name, storages and sources are not compared.
        /// </summary>
        public bool Equals(DiskSpace other)
        {
            if (Size == other.Size)
            {
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is DiskSpace))
            {
                return false;
            }

            return Equals(obj as DiskSpace);
        }

        /// <summary>
        /// Hashes Size only, consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 11;
            hash = (hash * 17) + Size.GetHashCode();
            return hash;
        }
    }
}
