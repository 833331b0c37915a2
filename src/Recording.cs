namespace UltraViewEVP.Vos
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using UltraViewEVP.Configuration.Registry;

    /// <summary>
    /// This class represents an array of storage which I called recording. A recording is technically a storage for which we configure
    /// the schedule following a week basis.
    /// Several storages can be associated to a single stream identifier.
    /// </summary>
    public class Recording : IVwEntity, IXmlSerializable, IEquatable<Recording>
    {
        /// <summary>
        /// Parent will always be a VideoInput in this case.
        /// </summary>
        private IVwEntity parent = null;

        /// <summary>
        /// Parent will always be a VideoInput in this case.
        /// </summary>
        [XmlIgnore]
        public IVwEntity Parent
        {
            get => this.parent;
            set => this.parent = value;
        }

        /// <summary>
        /// This is the set of storages which are referenced by this recording
        /// </summary>
        private List<Storage> referencedStorages = new List<Storage>();

        /// <summary>
        /// This is the set of storages which are referenced by this recording
        /// </summary>
        [XmlIgnore]
        public List<Storage> ReferencedStorages => this.referencedStorages;

        /// <summary>
        /// This method will rebuild hierarchy, which means it will fill all hierarchical references between the configuration
        /// items. It has to be called after import from registry.
        /// </summary>
        public void RebuildHierarchy()
        {
            // Every storage is registered with the device disk space before its stream is linked.
            // This assumes Parent is a VideoInput whose Parent is a VwConfiguration, and the casts
            // throw otherwise.
            foreach (Storage entry in this.referencedStorages)
            {
                ((VwConfiguration)this.Parent.Parent).Device.DiskSpace.AddStorage(entry);
            }

            // migrate the stream identifier to the related object
            foreach (Storage entry in this.referencedStorages)
            {
                // "Primary" is tested first and decimated identifiers also contain it. An
                // identifier with neither word leaves RecordedStream unset.
                if (entry.StreamIdentifier.Contains("Primary"))
                {
                    entry.RecordedStream = ((VideoInput)this.Parent).PrimaryStream;

                    if (entry.StreamIdentifier.Contains(Keywords.Decimated))
                    {
                        // Decimated identifiers end in "_" plus the slave index written by
                        // DeserializeRegistry, so "PrimaryDecimated_2" yields 2 and
                        // SlaveStreams[2]. A missing or non-numeric suffix throws FormatException.
                        int index = int.Parse(entry.StreamIdentifier.Substring(entry.StreamIdentifier.IndexOf("_") + 1));
                        entry.SlaveStream =
                            ((VideoInput)this.Parent).PrimaryStream.SlaveStreams[index];
                    }
                }
                else if (entry.StreamIdentifier.Contains("Alternate"))
                {
                    entry.RecordedStream = ((VideoInput)this.Parent).AlternateStream;

                    if (entry.StreamIdentifier.Contains(Keywords.Decimated))
                    {
                        int index = int.Parse(entry.StreamIdentifier.Substring(entry.StreamIdentifier.IndexOf("_") + 1));
                        entry.SlaveStream =
                            ((VideoInput)this.Parent).AlternateStream.SlaveStreams[index];
                    }
                }
            }
        }

        /// <summary>
        /// Serializing a recording to the registry is not supported; this method always throws.
        /// </summary>
        /// <param name="inRegistryNode">The registry node holding the recording value of primary or alternate</param>
        public void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            // Recordings are exported only to XML, so this always throws.
            throw new Exception("[Recording.SerializeRegistry] The method or operation is not implemented.");
        }

        /// <summary>
        /// This method will fill the recording entity with all contained storages
        /// </summary>
        /// <param name="inRegistryNode">The registry node describing the recording at spot id</param>
        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            DiskSpace diskSpace = ((VwConfiguration)this.Parent.Parent).Device.DiskSpace;
            // The registry node name must be the numeric spot id. A parse failure here is outside
            // the try and is not wrapped.
            int logicalIndex = int.Parse(inRegistryNode.Name);
            try
            {
                foreach (StreamSource source in ((VwConfiguration)this.Parent.Parent).Device.DiskSpace.Sources.Values)
                {
                    // Spot id and source id are both shifted by 501 and compared through
                    // PortMapper. A source belongs to this spot only when both give the same video
                    // input index and both are local or both are not. A negative index for the
                    // spot matches no source.
                    bool sourceFound = (PortMapper.CalculateVideoInputIndexFromId(501 + logicalIndex) >= 0) && (PortMapper.CalculateVideoInputIndexFromId(501 + source.SourceId) == PortMapper.CalculateVideoInputIndexFromId(501 + logicalIndex)) && (PortMapper.IsPortIdLocal(501 + logicalIndex) == PortMapper.IsPortIdLocal(501 + source.SourceId));

                    // We need to keep backward compatibility with an older version of the registry, treating a different recording
                    if (((VwConfiguration)this.Parent.Parent).ConfigurationToolVersion.Length == 0)
                    {
                        bool spotIsRemote = logicalIndex > PortMapper.VideoPortsSpace;
                        bool sourceIsRemote = source.SourceId > PortMapper.VideoPortsSpace;
                        // Old registries without a configuration tool version use a different
                        // rule. Spot and source must lie on the same side of 500, and their ids
                        // must differ by 0, 125, 250 or 375 in either direction. Spot 3 matches
                        // sources 3, 128, 253 and 378, and spot 128 also matches source 3.
                        sourceFound = (spotIsRemote == sourceIsRemote) && ((source.SourceId == logicalIndex) || (source.SourceId == (logicalIndex + 125)) || (source.SourceId == (logicalIndex + 250)) || (source.SourceId == (logicalIndex + 375)) || (source.SourceId == (logicalIndex)) || ((source.SourceId + 125) == logicalIndex) || ((source.SourceId + 250) == logicalIndex) || ((source.SourceId + 375) == (logicalIndex)));
                    }

                    if (sourceFound)
                    {
                        string streamDescription = string.Empty;

                        // The four flag combinations cover every case, so the description is never
                        // left empty. The decimated index is appended so RebuildHierarchy can
                        // parse it back.
                        if (!source.IsAlternate && !source.IsLowBandwidth)
                        {
                            streamDescription = "Primary";
                        }
                        else if (source.IsAlternate && !source.IsLowBandwidth)
                        {
                            streamDescription = "Alternate";
                        }
                        else if (!source.IsAlternate && source.IsLowBandwidth)
                        {
                            streamDescription = "PrimaryDecimated_" + source.DecimatedIndex;
                        }
                        else if (source.IsAlternate && source.IsLowBandwidth)
                        {
                            streamDescription = "AlternateDecimated_" + source.DecimatedIndex;
                        }

                        // Each storage is reparented to the disk space because WriteXml later
                        // divides by that parent's size.
                        foreach (Storage storage in source.Storages.Values)
                        {
                            storage.Parent = diskSpace;

                            /* set the storage recording setting */
                            storage.StreamIdentifier = streamDescription;

                            /* store each storage in the recording setting */
                            this.referencedStorages.Add(storage);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure is rethrown with the original as inner exception.
                throw new Exception("[Reg2Xml] Fill recording node", exception);
            }
        }

        /// <summary>
        /// This method is supposed to return the XML Schema describing a recording node in the hierarchy. However, we do not consider
        /// the XML Schema, so this method always throws.
        /// </summary>
        /// <returns>never returns</returns>
        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// This method will deserialize a Recording object from a XMLReader. It will adequately try to recreate hierarchical references. I can be assumed
        /// that when this method returns a valid VwConfiguration/RecordingSchedule object will be fully created (references and all).
        /// </summary>
        /// <param name="reader">The XmlReader to create the Recording object from</param>
        public void ReadXml(XmlReader reader)
        {
            // The document serves only as a factory for the nodes handed to Storage.
            var document = new XmlDocument();

            // An empty element holds no storage and has no end tag to stop at.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            // Each child element of Recording becomes one Storage, built from an element node with
            // the same name.
            while (reader.Read())
            {
                // we just read the end element corresponding the current element
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.CompareTo("Recording") == 0)
                {
                    // The reader moves past the closing Recording tag, so the caller resumes on
                    // the next sibling.
                    reader.Read();

                    // finish here
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element)
                {
                    var node = document.CreateNode(XmlNodeType.Element, reader.Name, string.Empty);
                    var deepReader = reader.ReadSubtree();
                    while (deepReader.Read())
                    {
                        // Reading the subtree to its end leaves the outer reader on this child's
                        // end tag.
                        node.InnerXml += deepReader.ReadOuterXml();
                    }

                    this.referencedStorages.Add(new Storage(node));
                }
            }
        }

        /// <summary>
        /// This method will serialize a Recording object to a XMLWriter using an XML format
        /// </summary>
        /// <param name="writer">The XmlWriter to write the Recording to</param>
        public void WriteXml(XmlWriter writer)
        {
            // The list is sorted in place first, so the output order does not depend on import
            // order.
            this.referencedStorages.Sort();
            foreach (var storage in this.referencedStorages)
            {
                // Every storage that is not continuous is written as an event recording.
                if (storage.StorageType == StorageType.CONTINUOUS)
                {
                    writer.WriteStartElement("ContinuousRecording");
                    writer.WriteElementString("Stream", storage.StreamIdentifier);

                    writer.WriteStartElement("Schedule");
                    // Days are always written Sunday to Saturday.
                    writer.WriteElementString("Sunday", storage.Schedule.DaySchedule[Week.SUNDAY]);
                    writer.WriteElementString("Monday", storage.Schedule.DaySchedule[Week.MONDAY]);
                    writer.WriteElementString("Tuesday", storage.Schedule.DaySchedule[Week.TUESDAY]);
                    writer.WriteElementString("Wednesday", storage.Schedule.DaySchedule[Week.WEDNESDAY]);
                    writer.WriteElementString("Thursday", storage.Schedule.DaySchedule[Week.THURSDAY]);
                    writer.WriteElementString("Friday", storage.Schedule.DaySchedule[Week.FRIDAY]);
                    writer.WriteElementString("Saturday", storage.Schedule.DaySchedule[Week.SATURDAY]);
                    writer.WriteEndElement();
                    // not mandatory in schedules
                    writer.WriteElementString(
                        "Percentage",
                        (((double)(storage.Size * 100) / ((DiskSpace)storage.Parent).Size).ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    writer.WriteElementString("TimeLength", storage.TimeLength.ToString());

                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteStartElement("EventRecording");
                    writer.WriteElementString("Stream", storage.StreamIdentifier);
                    writer.WriteElementString("RecordOnEvent", storage.EventName);
                    writer.WriteElementString("PreAlarmDuration", storage.PreDuration.ToString());
                    writer.WriteElementString("PostAlarmDuration", storage.PostDuration.ToString());
                    // not mandatory in schedules
                    writer.WriteElementString(
                        "Percentage",
                        (((double)(storage.Size * 100) / ((DiskSpace)storage.Parent).Size).ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    writer.WriteElementString("TimeLength", storage.TimeLength.ToString());

                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Overriden equality operator
        /// </summary>
        /// <param name="firstArg">left argument of the expression</param>
        /// <param name="secondArg">right argument of the expression</param>
        /// <returns>true is arguments are equal, otherwise false</returns>
        public static bool operator ==(Recording firstArg, Recording secondArg)
        {
            // ReferenceEquals avoids calling this operator recursively, and two nulls compare
            // equal here.
            if (object.ReferenceEquals(firstArg, secondArg))
            {
                return true;
            }

            if (object.ReferenceEquals(firstArg, null))
            {
                return false;
            }

            if (object.ReferenceEquals(secondArg, null))
            {
                return false;
            }

            return firstArg.Equals(secondArg);
        }

        /// <summary>
        /// Overriden inequality operator
        /// </summary>
        /// <param name="firstArg">left argument of the expression</param>
        /// <param name="secondArg">right argument of the expression</param>
        /// <returns>true is arguments are not equal, otherwise false</returns>
        public static bool operator !=(Recording firstArg, Recording secondArg) => !(firstArg == secondArg);

        /// <summary>
        /// Equatable implementation
        /// </summary>
        /// <param name="other">the right object to compare with</param>
        /// <returns>true is this equal other, otherwise false</returns>
        public bool Equals(Recording other)
        {
            bool equals = true;

            if (this.ReferencedStorages != null)
            {
                if (other.ReferencedStorages != null)
                {
                    // Both lists are sorted in place, so storage order never affects equality, and
                    // callers afterwards see both lists reordered.
                    this.ReferencedStorages.Sort();
                    other.ReferencedStorages.Sort();

                    // SequenceEqual compares the storages pairwise, so lists of different length
                    // are never equal.
                    equals &= this.ReferencedStorages.SequenceEqual(other.ReferencedStorages);
                }
                else
                {
                    equals = false;
                }
            }
            else if (other.ReferencedStorages != null)
            {
                equals = false;
            }

            return equals;
        }

        /// <summary>
        /// Base object overriend equals method
        /// </summary>
        /// <param name="obj">right value to compare</param>
        /// <returns>true if obj is a Recording and that Equals returns true, otherwise false</returns>
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter cannot be cast to Recording return false.
            if (!(obj is Recording))
            {
                // Objects of any other type are never equal to a Recording.
                return false;
            }

            // Return true if the fields match:
            return this.Equals(obj as Recording);
        }

        /// <summary>
        /// Overriden getHashCode method
        /// </summary>
        /// <returns>an integer, the hashcode</returns>
        public override int GetHashCode()
        {
            int hash = 11;

            if (this.ReferencedStorages != null)
            {
                hash = (hash * 17) + Comparers.GetContentHashCode(this.ReferencedStorages);
            }

            return hash;
        }
    }
}
