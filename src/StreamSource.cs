/*
 * Describes one video stream of a video input: its encoding settings (resolution, bandwidth, frame
 * rate, codec, rotation, compression, low latency), plus optional slave streams and video
 * processors, and maps them to and from registry nodes. SerializeRegistry writes an Access Manager
 * Video entry for local inputs and a Sources entry, then lets slave streams and processors write
 * their own nodes into the same root. DeserializeRegistry reads either form back and tells them
 * apart by where the node sits in the tree. Frame rates are stored as numerator/denominator pairs
 * whose denominator carries a skip factor, and GetFpsFromSkip turns such a pair back into frames
 * per second. Port ids and remote port ids are drawn from counters on the VwConfiguration reached
 * through Parent.Parent, so the parent chain must be set before any registry work, and the order
 * in which streams first ask for ids decides their numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Globalization;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Tools;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// Represents a stream source.
    /// Used by Video input <see cref="VideoInput"/>.
    /// </summary>

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StreamSource : IVwEntity, IEquatable<StreamSource>
    {
        #region Fields

        #region internally used fields

        private int sourceId = 0;

        /// <summary>
        /// Source identifier.
        /// </summary>
        [XmlIgnore]
        public int SourceId
        {
            get
            {
                return sourceId;
            }
            set
            {
                sourceId = value;
            }
        }        

        private string sessionName = string.Empty;
        [XmlIgnore]
        public string SessionName
        {
            get
            {
                return sessionName;
            }
            set
            {
                sessionName = value;
            }
        }

        /// <summary>
        /// Drives the alternate postfix in session names and the alternate variants of port
        /// numbers, and stops video processor loading in DeserializeRegistry; AddActivityDetection
        /// does not read it and tests identity with the input's AlternateStream instead.
        /// </summary>
        private bool isalternate = false;

        /// <summary>
        /// True if alternate suffix.
        /// </summary>
        [XmlIgnore]
        public bool IsAlternate
        {
            get
            {
                return isalternate;
            }
            set
            {
                isalternate = value;
            }
        }

        private bool islowBandwidth = false;

        /// <summary>
        /// True if this Stream is a decimated Stream
        /// </summary>
        [XmlIgnore]
        public bool IsLowBandwidth
        {
            get
            {
                return islowBandwidth;
            }
            set
            {
                islowBandwidth = value;
            }
        }

        private int decimatedIndex = 0;
        /// <summary>
        /// the decimated stream frame rate index
        /// </summary>
        [XmlIgnore]
        public int DecimatedIndex
        {
            get
            {
                return decimatedIndex;
            }
            set
            {
                decimatedIndex = value;
            }
        }

        /// <summary>
        /// This class never adds entries; the property hands out this same dictionary instance, so
        /// callers fill and clear it in place.
        /// </summary>
        private Dictionary<int, Storage> storages = new Dictionary<int, Storage>();
        /// <summary>
        /// A List of storages that share this common source.
        /// </summary>
        [XmlIgnore]
        public Dictionary<int, Storage> Storages
        {
            get
            {
                return storages;
            }
        }

        /// <summary>
        /// Expected to be a VideoInput whose own Parent is a VwConfiguration; most methods cast it
        /// without checks, so a missing or differently typed parent throws NullReferenceException
        /// or InvalidCastException.
        /// </summary>
        private IVwEntity parent;

        /// <summary>
        /// Get/Sets the parent's node of this source.
        /// </summary>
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
        /// Each dictionary holds at most this stream's id, keyed by the stream itself as a reference.
        /// </summary>
        private Dictionary<StreamSource, int> portIdsAnalog = new Dictionary<StreamSource, int>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// Both caches use ReferenceEqualityComparer because this class overrides Equals and
        /// GetHashCode on mutable settings; a value-based key would change its hash whenever a
        /// setting changes, and the cached id could then no longer be found.
        /// </summary>
        private Dictionary<StreamSource, int> portIdsIp = new Dictionary<StreamSource, int>(ReferenceEqualityComparer.Instance);

        #endregion internally used fields


        #region vos fields

        /// <summary>
        /// Fields in this region marked XmlElement are written to XML under those element names;
        /// GopSize here and the fields above carry XmlIgnore instead.
        /// </summary>
        private Resolution resolution = new Resolution();
        /// <summary>
        /// Resolution of the stream
        /// </summary>
        [XmlElement("Resolution")]
        public Resolution Resolution
        {
            get
            {
                return resolution;
            }
            set
            {
                resolution = value;
            }
        }

        /// <summary>
        /// Summed across encoder nodes when a local stream is loaded and split across them on save
        /// for analog inputs; GetTimeLength uses it as the stream's rate.
        /// </summary>
        private int bandwidth = 0;
        /// <summary>
        /// The bandwidth expected for this stream, in kilobytes per second.
        /// </summary>
        [XmlElement("Bandwidth")]
        public int Bandwidth
        {
            get
            {
                return bandwidth;
            }
            set
            {
                bandwidth = value;
            }
        }

        /// <summary>
        /// GetSkipValue compares this requested rate with the input's maximum rate to get a skip
        /// count; a value of zero or less makes the skip -1, which drops the frame-rate keys from
        /// the Sources entry.
        /// </summary>
        private float frameRate = 0;
        /// <summary>
        /// The frame rate of the stream
        /// </summary>
        [XmlElement("FrameRate")]
        public float FrameRate
        {
            get
            {
                return frameRate;
            }
            set
            {
                frameRate = value;
            }
        }

        private bool lowlatencyEnabled = false;
        /// <summary>
        /// Enable low latency.
        /// </summary>
        [XmlElement("LowLatencyEnabled")]
        public bool LowLatencyEnabled
        {
            get
            {
                return lowlatencyEnabled;
            }
            set
            {
                lowlatencyEnabled = value;
            }
        }

        /// <summary>
        /// Any negative value counts as unset, and the getter then asks the parent input for a
        /// value.
        /// </summary>
        private int gopSize = -1;
        /// <summary>
        /// The number of frames between full frames
        /// </summary>
        [XmlIgnore]
        public int GopSize
        {
            get
            {
                // Computed on every read instead of stored, so while gopSize stays negative a
                // later change to LowLatencyEnabled or FrameRate changes the reported GOP size.
                if (gopSize < 0)
                {
                    return ((VideoInput)Parent).GetGopSize(lowlatencyEnabled, frameRate);
                }
                return gopSize;
            }
            set
            {
                gopSize = value;
            }
        }

        /// <summary>
        /// Starts as MPEG4, which sends GetTimeLength down the ASP bandwidth path for non-SVC
        /// inputs.
        /// </summary>
        private Codecs codec = Codecs.MPEG4;
        /// <summary>
        /// Video encoding codec
        /// </summary>
        [XmlElement("CodecType")]
        public Codecs Codec
        {
            get
            {
                return codec;
            }
            set
            {
                codec = value;
            }
        }

        private int rotation = 0;
        /// <summary>
        /// The rotation.
        /// </summary>
        [XmlElement("Rotation")]
        public int Rotation
        {
            get
            {
                return rotation;
            }
            set
            {
                rotation = value;
            }
        }

        /// <summary>
        /// Defaults to 50; DeserializeRemoteStream sets it to 0, while local loading reads it from
        /// IpcamCompression.
        /// </summary>
        private int compressionFactor = 50;

        /// <summary>
        /// Compression factor.
        /// </summary>
        [XmlElement("CompressionFactor")]
        public int CompressionFactor
        {
            get
            {
                return compressionFactor;
            }
            set
            {
                compressionFactor = value;
            }
        }
        #endregion vos fields

        #region adtc fields

        /// <summary>
        /// Stays null until deserialization finds a slave entry or a caller assigns a list; Equals
        /// treats null and an empty list as different.
        /// </summary>
        private List<SlaveStream> slaveStreams; // null for analog

        /// <summary>
        /// Defines a stream source with a decimated or slave mode.
        /// </summary>
        [XmlArray("DecimatedStreamList"), XmlArrayItem("DecimatedStream")]
        public List<SlaveStream> SlaveStreams
        {
            get
            {
                return slaveStreams;
            }
            set
            {
                slaveStreams = value;
            }
        }


        /// <summary>
        /// Set only by AddActivityDetection; when present, SerializeRegistry writes it after the
        /// slave streams and before the video processors.
        /// </summary>
        private VideoProcessor activityDetection;

        
        /// <summary>
        /// Rebuilt from the Video Processing Manager node by DeserializeRegistry; Equals sorts this
        /// list in place.
        /// </summary>
        private List<VideoProcessor> videoProcessors; // null for analog

        /// <summary>
        /// Defines a stream source with video processors.
        /// </summary>       
        [XmlArray("VideoAnalytics"), XmlArrayItem("VideoProcessor")]
        public List<VideoProcessor> VideoProcessors
        {
            get
            {
                return videoProcessors;
            }
            set
            {
                videoProcessors = value;
            }
        }

        #endregion adtc fields

        #endregion Fields

        #region Comparision functions

        /// <summary>
        /// Finds the <see cref="StreamSource"/> that has a specific <see cref="VideoProcessor"/>.
        /// </summary>
        /// <param name="processorToFind">target <see cref="VideoProcessor"/></param>
        /// <returns><see cref="StreamSource"/> that contains the specified <see cref="VideoProcessor"/></returns>
        public static Predicate<StreamSource> CompareStreamSource(VideoProcessor processorToFind)
        {
            // Matches by processor name only; a null processor, or a stream with no processor
            // list, never matches.
            return delegate(StreamSource stream)
            {
                return (stream.VideoProcessors != null) && processorToFind != null ? stream.VideoProcessors.Exists(VideoProcessor.CompareVideoProcessor(processorToFind.Name)) : false;
            };
        }

        public static Predicate<StreamSource> CompareStreamSource(string processorNameToFind)
        {
            // Same name match as the overload above, but the name is passed straight through, null
            // included.
            return delegate(StreamSource stream)
            {
                return stream.VideoProcessors != null ? stream.VideoProcessors.Exists(VideoProcessor.CompareVideoProcessor(processorNameToFind)) : false;
            };
        }

        public static bool operator ==(StreamSource firstArg, StreamSource secondArg)
        {
            // Covers both operands being null as well as both being the same instance.
            if (object.ReferenceEquals(firstArg, secondArg))
            {
                return true;
            }
            // Ensure that neither argument is null
            if (object.ReferenceEquals(firstArg, null))
            {
                return false;
            }
            if (object.ReferenceEquals(secondArg, null))
            {
                return false;
            }
            // Both operands are known to be non-null here, so Equals(StreamSource) never receives
            // null through this operator.
            return firstArg.Equals(secondArg);
        }


        public static bool operator !=(StreamSource firstArg, StreamSource secondArg)
        {
            return !(firstArg == secondArg);
        }

        /// <summary>
        /// Two streams are equal when their slave lists are both null or equal in list order, their
        /// processor lists match regardless of order, and the seven encoding settings match.
        /// SourceId, IsAlternate, Parent, GopSize and Storages play no part.
        /// </summary>
        public bool Equals(StreamSource other)
        {
            bool equality = true;

            if (SlaveStreams != null)
            {
                if (other.SlaveStreams != null)
                {
                    // Slave streams are compared in list order without sorting, so the same slaves
                    // in another order make the streams unequal.
                    equality = equality && SlaveStreams.SequenceEqual(other.slaveStreams);
                }
                else
                {
                    equality = false;
                }
            }
            else
            {
                if (other.SlaveStreams != null)
                {
                    equality = false;
                }
            }

            // Processor lists are checked only when both sides have one; when either is null this
            // step is skipped and the lists do not affect the result.
            if (equality && VideoProcessors != null && other.VideoProcessors != null)
            {
				// sorting is REQUIRED or else SequenceEqual will fail!
				VideoProcessors.Sort();
				// Both lists are reordered in place, so comparing two streams changes the
				// processor order seen by later callers, including the PluginNodes indexes that
				// FillRegistryAccessManagerVideo takes from list positions.
				other.VideoProcessors.Sort();

				equality = equality && VideoProcessors.SequenceEqual(other.VideoProcessors);
            }

            if (equality)
            {
                // Resolution is compared with its own != operator, and FrameRate as an exact
                // float.
                if (Bandwidth != other.Bandwidth ||
                    Codec != other.Codec ||
                    CompressionFactor != other.CompressionFactor ||
                    FrameRate != other.FrameRate ||
                    LowLatencyEnabled != other.LowLatencyEnabled ||
                    Resolution != other.Resolution ||
                    Rotation != other.Rotation)
                {
                    equality = false;
                }
            }

            return equality;
        }

        public override bool Equals(object obj)
        {
            // If parameter is null, return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter cannot be cast to StreamSource return false.
            StreamSource p = obj as StreamSource;
            if (p == null)
            {
                return false;
            }

            // Return true if the fields match:
            return Equals(obj as StreamSource);
        }

        /// <summary>
        /// Combines the same seven settings as Equals, starting from 11 and multiplying by 17 at
        /// each step; unchecked lets the running value wrap around instead of throwing. Example: an
        /// int Bandwidth of 500 makes the first step 11 * 17 + 500 = 687.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 11;

                hash = hash * 17 + Bandwidth.GetHashCode();
                hash = hash * 17 + Codec.GetHashCode();
                hash = hash * 17 + CompressionFactor.GetHashCode();
                hash = hash * 17 + FrameRate.GetHashCode();
                hash = hash * 17 + LowLatencyEnabled.GetHashCode();
                hash = hash * 17 + Resolution.GetHashCode();
                hash = hash * 17 + Rotation.GetHashCode();

                // List hashes are mixed in only when the list exists, and are computed from the
                // list contents through Comparers.GetContentHashCode.
                if (SlaveStreams != null)
                {
                    hash = hash * 17 + Comparers.GetContentHashCode(SlaveStreams);
                }

                if (VideoProcessors != null)
                {
                    hash = hash * 17 + Comparers.GetContentHashCode(VideoProcessors);
                }
                return hash;
            }
        }

        #endregion Comparision functions


        #region IVwEntity Members

        /// <summary>
        /// Requests this stream's port id first, which draws the next number from the
        /// configuration's counter when none is cached. It then points every slave stream and video
        /// processor back at this stream and recurses into each. Running it over the streams in a
        /// fixed order keeps port numbering stable.
        /// </summary>
        public void RebuildHierarchy()
        {
            // The returned id is discarded; the call is made only for its caching side effect.
            GetPortId();
            if (slaveStreams != null)
            {
                foreach (IVwEntity stream in slaveStreams)
                {
                    stream.Parent = this;   // back pointers
                    stream.RebuildHierarchy();
                }
            }

            if (videoProcessors != null)
            {
                foreach (IVwEntity processor in videoProcessors)
                {
                    processor.Parent = this;    // back pointers
                    processor.RebuildHierarchy();
                }
            }
        }

        /// <summary>
        /// Writes this stream's entries into the configuration root node passed in: an Access
        /// Manager Video entry for local inputs only, and a Sources entry. It then has each slave
        /// stream, the activity detection processor and each video processor write into the same
        /// root.
        /// </summary>
        public void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            bool isAlt = IsAlternate;
            // Access Manager Video section
            if (((VideoInput)Parent).Data.Address == "localhost")
            {
                // The subnode name is the raw input name plus the alternate postfix; the
                // SessionName key written inside has its spaces replaced by underscores, so the
                // two can differ.
                string sessionName = ((VideoInput)Parent).Data.Name;
                if (isAlt)
                {
                    sessionName += PostfixValues.AlternatePostfix;
                }
                // This Access Manager/Video/<session> layout is what DeserializeRegistry
                // recognises by the name of the node's grandparent.
                VWRegistryNode amSubNode = inRegistryNode.SubNodes["Access Manager"].SubNodes["Video"].SubNodes[sessionName];
                FillRegistryAccessManagerVideo(amSubNode);
            }

            //Sources section
            FillSource(inRegistryNode.SubNodes["Sources"], null);

            // If the stream has slave streams,store them too
            if (slaveStreams != null)
            {
                // Slaves write into the same root node after this stream's own entries.
                foreach (SlaveStream s in slaveStreams)
                {
                    s.SerializeRegistry(inRegistryNode);
                }
            }

            //Now store the activity detection associated with this stream
            if (activityDetection != null)
            {
                activityDetection.SerializeRegistry(inRegistryNode);
            }

            //Now store the video processors associated with this stream
            if (videoProcessors != null)
            {
                foreach (VideoProcessor ad in videoProcessors)
                {
                    ad.SerializeRegistry(inRegistryNode);
                }
            }

        }

        /// <summary>
        /// Tells local from remote by the node's grandparent. A local stream node sits at Access
        /// Manager/Video/&lt;session&gt;, so the configuration root is three levels up; a remote
        /// node sits at Sources/&lt;id&gt;, two levels up. Parent and Parent.Parent must already be
        /// set, because processor loading reads the configuration's tool version and the input's
        /// name.
        /// </summary>
        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            VWRegistryNode configurationNode = null;

            if (inRegistryNode.SuperNode.SuperNode.Name == "Access Manager")
            {
                configurationNode = inRegistryNode.SuperNode.SuperNode.SuperNode;
                DeserializeLocalStream(inRegistryNode);
            }
            else
            {
                configurationNode = inRegistryNode.SuperNode.SuperNode;
                DeserializeRemoteStream(inRegistryNode);
            }
            // Deserialize video processors
            if (configurationNode.SubNodes.ContainsKey("Video Processing Manager") &&
                !((VwConfiguration)Parent.Parent).ConfigurationToolVersion.StartsWith("4.2") &&
                !((VwConfiguration)Parent.Parent).ConfigurationToolVersion.Equals("") &&
                !IsAlternate)
            {
                // Reached only when the Video Processing Manager node exists, the configuration
                // tool version is non-empty and does not start with "4.2", and this is not the
                // alternate stream; any earlier processor list is then replaced.
                VideoProcessors = new List<VideoProcessor>();

                foreach (KeyValuePair<string, VWRegistryNode> sn in configurationNode.SubNodes["Video Processing Manager"].SubNodes)
                {
                    // A processor belongs to this stream when its VideoInputId key equals the
                    // input's name, compared as an exact, case-sensitive string.
                    if (sn.Value.SubKeys["VideoInputId"].KeyValueStr == ((VideoInput)Parent).Data.Name)
                    {
                        VideoProcessor newVProcessor = new VideoProcessor();
                        // Parent is assigned before the processor reads its node, the same order
                        // used for slave streams.
                        newVProcessor.Parent = this;
                        newVProcessor.DeserializeRegistry(sn.Value);
                        VideoProcessors.Add(newVProcessor);
                    }
                }
            }
        }

        /// <summary>
        /// Estimates the source recording time given the hard drive storage space.
        /// </summary>
        /// <param name="storageSpace">storage space in Gb</param>
        /// <returns>time in seconds</returns>
        public int GetTimeLength(int storageSpace)
        {
            // Stays 0 for non-SVC inputs whose codec is neither MJPEG nor MPEG4, and the formula
            // below then gives five times the storage space.
            double bandwidth = 0;

            // SVC inputs always use the subscale-inclusive SVC estimate, whatever the codec.
            if (((VideoInput)parent).Manufacturer == Manufacturers.SVC)
            {
                bandwidth = ComputeBandwidthSVC(true);
            }
            else if(Codec == Codecs.MJPEG)
            {
                // ComputeBandwidthMJPEG always throws, so no estimate exists for MJPEG streams on
                // non-SVC inputs.
                bandwidth = ComputeBandwidthMJPEG();
            }
            else if (Codec == Codecs.MPEG4)
            {
                if (((VideoInput)parent).Manufacturer == Manufacturers.AXIS)
                {
                    bandwidth = ComputeBandwidthASP_AXIS();
                }
                else
                {
                    bandwidth = ComputeBandwidthASP();
                }
            }


            // Worked case: with bandwidth 0 and storageSpace 100, the result is 10 * 819200 /
            // 16384 = 500. A larger bandwidth subtracts a quantum-based reserve from the numerator
            // and also grows the denominator; when the reserve exceeds the storage term the result
            // is negative and is returned as is. Quantum is parsed with the invariant culture, so
            // it must use a dot as the decimal separator.
            double returnValue = (10 * (storageSpace * 8192.0 - 1.04 * bandwidth * (60 * double.Parse(DefaultConfigurationValues.Quantum, CultureInfo.InvariantCulture) + 10))) / (624 * bandwidth + 16384);
            if (returnValue > Int32.MaxValue)
            {
                throw new OverflowException("Return value is greater than maximum integer value.");
            }

            // Math.Round defaults to banker's rounding, so an exact 2.5 becomes 2.
            int epoch = (int)(Math.Round(returnValue));

            return epoch;
        }

        /// <summary>
        /// Scales the input's base denominator by one plus the skip count for this stream, or for
        /// the slave when one is given. Example for an NTSC input with the 30000/1001 base: fps
        /// rounds to 30, and a FrameRate of 15 gives a skip of 1 unless CameraSettings overrides
        /// it, so the result is 1001 * 2 = 2002. A frame rate of zero or less gives a skip of -1,
        /// and so a result of 0.
        /// </summary>
        internal int CalcFpsDenominator(SlaveStream slaveStream)
        {
            int fpsNum = GetFpsNumerator();
            int fpsDen = GetFpsDenominator();
            int fps = (int)Math.Round((float)fpsNum / (float)fpsDen);
            if (slaveStream == null)
            {
                fpsDen = fpsDen * (1 + GetSkipValue(FrameRate, fps));
            }
            else
            {
                fpsDen = fpsDen * (1 + GetSkipValue(slaveStream.FrameRate, fps));
            }

            return fpsDen;
        }

        /// <summary>
        /// Returns the numerator of the input's full frame rate. It is 30 for the VGA format, VGA
        /// camera types, one named camera type and one manufacturer. Under NTSC_M it is 30 for two
        /// more camera kinds and 30000 otherwise, which pairs with a denominator of 1001 for about
        /// 29.97 fps. It is 25 in every other case. The SupportedManufacturers lookup is keyed by
        /// IpcamType, analog inputs included.
        /// </summary>
        internal int GetFpsNumerator()
        {
            // might be overriden by camera settings
            int fpsNum = -1;
            string ipcamType = ((VideoInput)Parent).IpcamType;
            string format = ((VideoInput)Parent).Data.VideoFormat.ToString();
            if ((format.CompareTo("VGA") == 0) ||
                ipcamType.Contains("VGA") ||
                ipcamType.CompareTo("GE IP Camera (CamPlus 2)") == 0 ||
                VideoInput.SupportedManufacturers[ipcamType] == Manufacturers.PANASONIC)
            {
                fpsNum = 30;
            }
            else if (format.CompareTo("NTSC_M") == 0)
            {
                if (VideoInput.SupportedManufacturers[ipcamType] == Manufacturers.ACTI ||
                ipcamType.CompareTo("GE IP Camera (CamPlus)") == 0)
                {
                    fpsNum = 30;
                }
                else
                {
                    fpsNum = 30000;
                }
            }
            else
            {
                fpsNum = 25;
            }

            return fpsNum;
        }

        /// <summary>
        /// Mirrors GetFpsNumerator so the two form a rate: 1001 only for NTSC_M inputs outside the
        /// listed camera types and manufacturers, giving 30000/1001, and 1 everywhere else, giving
        /// 30/1 or 25/1. The first test does not look at the VGA format, but a VGA input still gets
        /// 1 from the final branch.
        /// </summary>
        internal int GetFpsDenominator()
        {
            // might be overriden by camera settings
            int fpsDen = -1;
            string ipcamType = ((VideoInput)Parent).IpcamType;
            string format = ((VideoInput)Parent).Data.VideoFormat.ToString();
            if (ipcamType.Contains("VGA") ||
                ipcamType.CompareTo("GE IP Camera (CamPlus 2)") == 0 ||
                VideoInput.SupportedManufacturers[ipcamType] == Manufacturers.PANASONIC ||
                VideoInput.SupportedManufacturers[ipcamType] == Manufacturers.ACTI)
            {
                fpsDen = 1;
            }
            else if (format.CompareTo("NTSC_M") == 0)
            {
                if (VideoInput.SupportedManufacturers[ipcamType] == Manufacturers.ACTI ||
                ipcamType.CompareTo("GE IP Camera (CamPlus)") == 0)
                {
                    fpsDen = 1;
                }
                else
                {
                    fpsDen = 1001;
                }
            }
            else
            {
                fpsDen = 1;
            }

            return fpsDen;
        }

        /// <summary>
        /// Skip count = round(max / current) - 1, the number of frames dropped between kept frames.
        /// Example: max 30 and current 7.5 give round(4) - 1 = 3 and the lookup key "30x7.5". For
        /// VOS-based inputs (the SVC8 table when low latency is on, SVC16 otherwise) and for two
        /// manufacturers with their own tables, CameraSettings may replace the computed value for
        /// that key. A current rate of zero or less returns -1 at once.
        /// </summary>
        internal int GetSkipValue(float currFrameRate, float maxFrameRate)
        {
            if (currFrameRate <= 0)
            {
                return -1;
            }
            Manufacturers manufacturer = ((VideoInput)Parent).Manufacturer;
            string model = ((VideoInput)Parent).Model;

            // A current rate above the maximum gives a ratio below 1. For example, 30 over 60
            // rounds 0.5 down to 0 and yields -1, which CalcFpsDenominator turns into a
            // denominator of 0.
            int skipValue = (int)Math.Round(maxFrameRate / currFrameRate) - 1;
            string key = maxFrameRate.ToString(CultureInfo.InvariantCulture) + "x" + currFrameRate.ToString(CultureInfo.InvariantCulture);
            if (((VideoInput)Parent).IsVosBased())
            {
                if (lowlatencyEnabled)
                {
                    CameraSettings.GetSkipValue("SVC8", key, ref skipValue);
                }
                else
                {
                    CameraSettings.GetSkipValue("SVC16", key, ref skipValue);
                }
            }
            else if (manufacturer == Manufacturers.AXIS)
            {
                CameraSettings.GetSkipValue("AXIS", key, ref skipValue);
            }
            else if (manufacturer == Manufacturers.PSIA)
            {
                CameraSettings.GetSkipValue("PSIA", key, ref skipValue);
            }

            return skipValue;
        }

        /// <summary>
        /// IP cameras draw from LastIpPortId and analog inputs from LastAnalogPortId, so the two
        /// kinds are numbered independently. Example: if LastIpPortId is 4, the first call on an IP
        /// stream sets it to 5 and returns 5, and later calls return 5 without touching the
        /// counter.
        /// </summary>
        internal int GetPortId()
        {
            // Dig it up
            // First Ip Cams
            IpCamera camera = ((VideoInput)Parent).Data.IpCamera;
            int res = 0;
            if (camera != null)
            {
                // Port ids are cached per stream and handed out once from the configuration's
                // counters. Calling this assigns a new number, so calling order decides numbering.
                // The cache is keyed by this object itself, so edits to its fields keep the id.
                if (portIdsIp.ContainsKey(this))
                {
                    res = portIdsIp[this];
                }
                else
                {
                    // With no configuration above the input, 0 is cached and then returned for the
                    // life of this object.
                    if (Parent.Parent != null)
                    {
                        VwConfiguration parentConfig = (VwConfiguration)Parent.Parent;
                        res = ++parentConfig.LastIpPortId;
                    }
                    portIdsIp.Add(this, res);
                }
            }
            else if (portIdsAnalog.ContainsKey(this))
            {
                res = portIdsAnalog[this];
            }
            else
            {
                // The analog path makes no such check and needs Parent.Parent to be a
                // VwConfiguration.
                VwConfiguration parentConfig = (VwConfiguration)Parent.Parent;
                res = ++parentConfig.LastAnalogPortId;
                portIdsAnalog.Add(this, res);
            }

            return res;
        }

        /// <summary>
        /// Builds an activity detection processor with a new plug-in and configuration. Its name is
        /// the device name, the activity detection postfix and the 1-based input index, so input
        /// index 0 ends in "_1". Its output port is derived from the video processing start port.
        /// Each call replaces any earlier processor, and SerializeRegistry writes it later.
        /// </summary>
        internal void AddActivityDetection()
        {
            // Only the alternate stream itself counts as alternate, whatever its settings.
            bool alternate = object.ReferenceEquals(this, ((VideoInput)Parent).AlternateStream);

            activityDetection = new VideoProcessor();
            activityDetection.Name = ((VwConfiguration)(Parent.Parent)).Device.General.Name + PostfixValues.ActivityDetectionPostfix + "_" + (((VideoInput)Parent).Index + 1);
            activityDetection.ProcessingPlugIn = new VideoProcessingPlugIn();
            activityDetection.ProcessingConfiguration = new VideoProcessingConfiguration();
            // The start port is a string parsed with int.Parse; the alternate flag selects the
            // alternate port variant in PortMapper.
            int startingPort = PortMapper.GetTcpPort(int.Parse(PortValues.VideoProcessingStartupPort), (((VideoInput)Parent).Index), alternate);
            activityDetection.OutputPort = startingPort;
            activityDetection.ProcessingType = VideoProcessingType.Ad;
            activityDetection.Parent = this;
        }

        // get fps number rounded to nearest 0,0.5 for SVC
        internal double GetFpsFromSkip(int fpsNumerator, int fpsDenominator, bool isLowLatency, Manufacturers manufacturer, string ipcamtype, string videoFormat)
        {
            // Converts a stored numerator/denominator pair back to fps, rounded to the nearest
            // half. Example: 30000/2002 is 14.985; adding 0.0001 and doubling gives 29.9702, which
            // rounds to 30, giving 15. For SVC and the three other listed manufacturers, a
            // positive rate from the CameraSettings table for the recovered skip replaces the
            // rounded value.
            double roundedFps = (double)fpsNumerator / (double)fpsDenominator;

            // round .0001 to remove floating point accuracy noise
            roundedFps = (Math.Round((roundedFps + .0001) * 2) / 2);

            int maxFpsNum = GetFpsNumerator();
            int maxFpsDen = GetFpsDenominator();
            int maxFps = (int)Math.Round((float)maxFpsNum / (float)maxFpsDen);
            // Reverses CalcFpsDenominator with integer division: (2002 - 1001) / 1001 = 1, and a
            // denominator that is not a whole multiple truncates, so 2500 also gives 1.
            int skipNumber = ((fpsDenominator - maxFpsDen) / (maxFpsDen));

            double fps;

            switch (manufacturer)
            {
                case Manufacturers.GE:
                case Manufacturers.SVC:
                    if (isLowLatency)
                    {
                        // The table is chosen by the low-latency flag passed in, not by this
                        // stream's LowLatencyEnabled.
                        fps = CameraSettings.RetrieveFrameRate("SVC8", skipNumber, maxFps);
                    }
                    else
                    {
                        fps = CameraSettings.RetrieveFrameRate("SVC16", skipNumber, maxFps);
                    }
                    if (fps > 0)
                    {
                        roundedFps = fps;
                    }
                    break;
                case Manufacturers.AXIS:
                    fps = CameraSettings.RetrieveFrameRate("AXIS", skipNumber, maxFps);
                    if (fps > 0)
                    {
                        roundedFps = fps;
                    }
                    break;
                case Manufacturers.PSIA:
                    fps = CameraSettings.RetrieveFrameRate("PSIA", skipNumber, maxFps);
                    if (fps > 0)
                    {
                        roundedFps = fps;
                    }
                    break;
                default:
                    break;
            }
            return roundedFps;
        }
        #endregion IVwEntity Members


        #region Registry functions

        /// <summary>
        /// Adds a Sources subnode keyed by GetSourceId for this stream and, when a slave is given,
        /// a second subnode for the slave, as long as the input has a stream list.
        /// </summary>
        internal void FillSource(VWRegistryNode inRegistryNode, SlaveStream slaveStream)
        {
            VideoInput inputSource = (VideoInput)Parent;


            List<Storage> vwStorages = new List<Storage>();
            if (inputSource.Recording != null)
            {
                foreach (Storage s in inputSource.Recording.ReferencedStorages)
                {
                    if (s.RecordedStream == this && s.SlaveStream == slaveStream)
                    {
                        vwStorages.Add(s);
                    }
                }
            }

            if (inputSource.Streams != null)
            {
                // GetSourceId may register the input in the configuration's RemotePortIds, so the
                // first source written for a remote address claims the next remote id.
                VWRegistryNode sourceRegistryNode = inRegistryNode.AddSubNode(GetSourceId(null).ToString());    // add the subnode at the ip camera port
                FillRegistrySourceNode(sourceRegistryNode, null);                                       // fill it out

                if (slaveStream != null)
                {
                    VWRegistryNode slaveSourceRegistryNode = inRegistryNode.AddSubNode(GetSourceId(slaveStream).ToString());    // add the subnode at the ip camera port
                    FillRegistrySourceNode(slaveSourceRegistryNode, slaveStream);                                // fill it out
                }

            }
        }

        /// <summary>
        /// The Sources id of this stream, or of its slave stream when one is given. The storages of
        /// the stream are filed under the same id.
        /// </summary>
        internal int GetSourceId(SlaveStream slaveStream)
        {
            VideoInput inputSource = (VideoInput)Parent;
            bool isAlternate = IsAlternate;
            int identifier = 0;       // will overridden by IP and casted.  Analog would start at 0..

            // Local inputs keep this PortMapper id; for remote ones it is replaced (master) or
            // offset (slave) below.
            identifier = PortMapper.CalculateVideoPortId(inputSource.Index, isAlternate);

            // The key combines the address with the input's video port, so all streams of one
            // input, whether master, alternate or slave, share one remote id.
            string key = inputSource.Data.Address + ":" + (inputSource.Index + PortMapper.FIRST_VIDEO_PORT);

            if (slaveStream != null)
            {
                identifier = PortMapper.CalculateVideoPortId(inputSource.Index, slaveStream.Index, isAlternate);
            }
            // don't need a remote port id for a local source
            if (inputSource.Data.Address.CompareTo("localhost") != 0)
            {
                // The first stream seen for a key takes ++LastRemotePortId and later ones reuse
                // it, so remote ids follow first-use order. Example: with LastRemotePortId at 2, a
                // new key stores and returns 3.
                if (!((VwConfiguration)Parent.Parent).RemotePortIds.ContainsKey(key))
                {
                    ((VwConfiguration)Parent.Parent).RemotePortIds.Add(key, ++((VwConfiguration)Parent.Parent).LastRemotePortId);
                }
                // A master takes the remote id, a slave adds it to its own port id.
                if (slaveStream == null)
                {
                    identifier = ((VwConfiguration)Parent.Parent).RemotePortIds[key];
                }
                else
                {
                    identifier += ((VwConfiguration)Parent.Parent).RemotePortIds[key];
                }
            }
            return identifier;
        }

        /// <summary>
        /// The input name with the alternate postfix, and for a slave stream the slave postfix, a
        /// dash and the 1-based slave index.
        /// </summary>
        internal string GetSessionName(SlaveStream slaveStream)
        {
            // Example: an input named Cam, on the alternate stream with slave index 0, gives "Cam"
            // + AlternatePostfix + SlavePostfix + "-1". Spaces are kept, unlike in the SessionName
            // key of FillRegistryAccessManagerVideo.
            string sessionName = ((VideoInput)Parent).Data.Name;
            if (IsAlternate)
            {
                sessionName += PostfixValues.AlternatePostfix;
            }
            if (slaveStream != null)
            {
                
                sessionName += PostfixValues.SlavePostfix + "-" + (slaveStream.Index + 1);
            }
            return sessionName;
        }

        /// <summary>
        /// Writes the master entry; slave entries use the overload below.
        /// </summary>
        internal void FillRegistryAccessManagerVideo(VWRegistryNode inRegistryNode)
        {
            FillRegistryAccessManagerVideo(inRegistryNode, null);
        }

        /// <summary>
        /// Fills one Access Manager Video entry for the master (slaveStream null) or for a slave.
        /// It mixes registry defaults, camera connection data, port numbers and encoding settings,
        /// then adds the encoder and streaming subnodes. The Master flag and the PortManagerId
        /// written here are what DeserializeLocalStream uses to pair slaves with their master.
        /// </summary>
        internal void FillRegistryAccessManagerVideo(VWRegistryNode inRegistryNode, SlaveStream slaveStream)
        {
            bool isAlternate = IsAlternate;
            // Defaults come back as strings and go through int.Parse, so a missing or non-numeric
            // default throws.
            inRegistryNode.AddSubKey("DebugFlags", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.AccessManagerSource, "DebugFlags")));
            inRegistryNode.AddSubKey("DisableVideoSignalAlarms", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.AccessManagerGlobal, "DisableVideoSignalAlarms")));
            inRegistryNode.AddSubKey("EncodingModeForFull", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.AccessManagerGlobal, "EncodingModeForFull")));
            if (((VideoInput)Parent).Data.VideoFormat != VideoFormat.UNKNOWN)
            {
                inRegistryNode.AddSubKey("Format", ((VideoInput)Parent).Data.VideoFormat.ToString());
            }
            inRegistryNode.AddSubKey("HostId", ((VwConfiguration)Parent.Parent).Device.General.Name);

            IpCamera camera = ((VideoInput)Parent).Data.IpCamera;
            // IncludeSubscales is 1 for analog inputs and for the one model named in the test, and
            // 0 for any other IP camera.
            if (camera != null && camera.Model.CompareTo("DC105E") != 0)
            {
                inRegistryNode.AddSubKey("IncludeSubscales", 0);
            }
            else
            {
                inRegistryNode.AddSubKey("IncludeSubscales", 1);
            }

            if (camera != null)
            {
                inRegistryNode.AddSubKey("IpcamAddress", camera.Address);
            }
            else
            {
                inRegistryNode.AddSubKey("IpcamAddress", "NONE");
            }
            inRegistryNode.AddSubKey("IpcamCodec", Codec.GetValue());

            inRegistryNode.AddSubKey("IpcamCompression", CompressionFactor);

            // Camera motion detection is enabled only for IP cameras, and only when activity
            // detection is on for the input or a processor of type Ad exists.
            if (((VideoInput)Parent).Data.ActivityDetectionEnabled || this.VideoProccessorsHaveActivityDetection())
            {
                if (camera != null)
                {
                    inRegistryNode.AddSubKey("IpcamMdEnable", 1);
                }
                else
                {
                    inRegistryNode.AddSubKey("IpcamMdEnable", 0);
                }
            }
            else
            {
                inRegistryNode.AddSubKey("IpcamMdEnable", 0);
            }

            inRegistryNode.AddSubKey("IpcamType", ((VideoInput)Parent).IpcamType);
            inRegistryNode.AddSubKey("IpcamModel", ((VideoInput)Parent).Model);
            if (camera != null)
            {
                // Analog inputs get empty credential strings.
                inRegistryNode.AddSubKey("IpcamUsername", camera.Username);
                inRegistryNode.AddSubKey("IpcamPassword", camera.Password);
            }
            else
            {
                inRegistryNode.AddSubKey("IpcamUsername", string.Empty);
                inRegistryNode.AddSubKey("IpcamPassword", string.Empty);
            }
            // GetPortManagerId goes through GetPortId, so writing this entry assigns the stream a
            // port id if it has none.
            inRegistryNode.AddSubKey("PortManagerId", GetPortManagerId());
            inRegistryNode.AddSubKey("IpmEnable", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.AccessManagerSource, "IpmEnable")));
            inRegistryNode.AddSubKey("IpmGroupAddress", (VWRegistry.GetDefault(VWRegistry.Section.AccessManagerSource, "IpmGroupAddress")));
            inRegistryNode.AddSubKey("IpmInterface", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.AccessManagerSource, "IpmInterface")));
            inRegistryNode.AddSubKey("IpmIpFragmentation", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.AccessManagerSource, "IpmIpFragmentation")));
            inRegistryNode.AddSubKey("IpmPort", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.AccessManagerSource, "IpmPort")));
            inRegistryNode.AddSubKey("IpmPrecedence", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.AccessManagerSource, "IpmPrecedence")));
            inRegistryNode.AddSubKey("IpmTtl", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.AccessManagerSource, "IpmTtl")));


            // DeserializeLocalStream finds slaves by this flag being 0.
            if (slaveStream == null)
            {
                inRegistryNode.AddSubKey("Master", 1);
            }
            else
            {
                inRegistryNode.AddSubKey("Master", 0);
            }
            inRegistryNode.AddSubKey("PortId", "0");

            if (isAlternate)
            {
                // Spaces become underscores here, while the Sources entry and the Access Manager
                // subnode name keep them.
                inRegistryNode.AddSubKey("SessionName", ((VideoInput)Parent).Data.Name.Replace(" ", "_") + PostfixValues.AlternatePostfix);
            }
            else
            {
                inRegistryNode.AddSubKey("SessionName", ((VideoInput)Parent).Data.Name.Replace(" ", "_"));
            }
            if (slaveStream != null)
            {
                // Slave entries append the slave postfix and the 1-based index to the session name
                // just written; slave index 1, for example, adds "-2".
                inRegistryNode.SubKeys["SessionName"].SetValue(inRegistryNode.SubKeys["SessionName"].KeyValueStr + PostfixValues.SlavePostfix + "-" + (slaveStream.Index + 1));
            }

            // add ptz port
            if (((VideoInput)Parent).PtzController != null)
            {
                // The PTZ port is the controller index added to the PTZ start port; 0 means there
                // is no controller.
                inRegistryNode.AddSubKey("PtzPort", ((VideoInput)Parent).PtzController.Index + int.Parse(PortValues.PtzStartupPort));
            }
            else
            {
                inRegistryNode.AddSubKey("PtzPort", 0);
            }

            // Reliable Network Subsection
            inRegistryNode.AddSubKey("TcpEnable", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.AccessManagerGlobal, "TcpEnable")));
            if (slaveStream == null)
            {
                // Master and slave use different PortMapper overloads, and the slave overload also
                // takes the slave index.
                inRegistryNode.AddSubKey("TcpPort", PortMapper.GetTcpPort(int.Parse(PortValues.VideoStartupPort), ((VideoInput)Parent).Index, isAlternate));
            }
            else
            {
                inRegistryNode.AddSubKey("TcpPort", PortMapper.GetTcpPort(int.Parse(PortValues.VideoStartupPort), ((VideoInput)Parent).Index, slaveStream.Index, isAlternate));
            }

            inRegistryNode.AddSubKey("UdpEnable", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.AccessManagerGlobal, "UdpEnable")));
            inRegistryNode.AddSubKey("UdpInterface", 0);
            // IP fragmentation follows the device's network setting rather than a registry
            // default.
            inRegistryNode.AddSubKey("UdpIpFragmentation", ((VwConfiguration)Parent.Parent).Device.Network.IpFragmentationEnabled?1:0);
            inRegistryNode.AddSubKey("UdpPrecedence", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.AccessManagerGlobal, "UdpPrecedence")));
            inRegistryNode.AddSubKey("UdpSourcePort", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.AccessManagerGlobal, "UdpSourcePort")));
            //SVC Section
            inRegistryNode.AddSubKey("DefaultGop", GopSize);
            // DefaultGop, written just above through GopSize, may come from the parent input when
            // no GOP size is set; DeserializeLocalStream reads it back to decide low latency.
            inRegistryNode.AddSubKey("IpcamRotation", rotation);
            // Both subnode groups depend on whether the input has an IP camera and on the
            // frame-rate skip.
            CreateEncoderNodes(inRegistryNode, slaveStream);
            CreateStreamingNodes(inRegistryNode, slaveStream);

            // A stream without a processor list, as an analog one may be, has no processors.
            if (((VideoInput)Parent).Data.ActivityDetectionEnabled || (VideoProcessors != null && VideoProcessors.Count != 0))
            {
                // Plugin nodes are written only for the primary stream's master entry.
                if (object.ReferenceEquals(this, ((VideoInput)Parent).PrimaryStream) && slaveStream == null)
                {
                    // One plugin subnode per processor, named by its list position; all of them
                    // share the same PluginId, built from the device name and the 1-based input
                    // index.
                    VWRegistryNode accessManagerPNode = inRegistryNode.AddSubNode("PluginNodes");
                    if (VideoProcessors != null && VideoProcessors.Count != 0)
                    {
                        foreach (VideoProcessor ad in VideoProcessors)
                        {
                            VWRegistryNode accessManagerADNode = accessManagerPNode.AddSubNode(VideoProcessors.IndexOf(ad).ToString());
                            accessManagerADNode.AddSubKey("PluginId", ((VwConfiguration)Parent.Parent).Device.General.Name + PostfixValues.ActivityDetectionPostfix + "_" + (((VideoInput)Parent).Index + 1));
                            accessManagerADNode.AddSubKey("PluginType", ad.ProcessingType.GetValue());
                            if (ad.ProcessingConfiguration != null)
                            {
                                accessManagerADNode.AddSubKey("ConfigName", ad.ProcessingConfiguration.FileName);
                            }
                            else
                            {
                                // Processors without a configuration fall back to the default
                                // config name.
                                accessManagerADNode.AddSubKey("ConfigName", VWRegistry.GetDefault(VWRegistry.Section.AccessManagerPlugins, "Config"));
                            }
                        }
                    }
                    else // Add default if to empty
                    {
                        // When activity detection is on for the input but there are no processors,
                        // a single default plugin entry "0" is written.
                        VWRegistryNode defaultVWRegistryNode = accessManagerPNode.AddSubNode("0");
                        defaultVWRegistryNode.AddSubKey("PluginId", ((VwConfiguration)Parent.Parent).Device.General.Name + PostfixValues.ActivityDetectionPostfix + "_" + (((VideoInput)Parent).Index + 1));
                        defaultVWRegistryNode.AddSubKey("PluginType", VWRegistry.GetDefault(VWRegistry.Section.AccessManagerPlugins, "PluginType"));
                        defaultVWRegistryNode.AddSubKey("ConfigName", VWRegistry.GetDefault(VWRegistry.Section.AccessManagerPlugins, "Config"));
                    }
                }
            }
        }



        /// <summary>
        /// Reads a local stream from its Access Manager Video entry: frame rate from the first
        /// streaming node, low latency from DefaultGop, codec, size, bandwidth as the sum over
        /// encoder nodes, optional rotation, and compression. It then gathers the slave entries.
        /// Keys other than Width, Height and IpcamRotation are read without checks.
        /// </summary>
        private void DeserializeLocalStream(VWRegistryNode inRegistryNode)
        {
            VWRegistryNode configurationNode = inRegistryNode.SuperNode.SuperNode.SuperNode;
            // StreamingNodes/0 is the full-size node written first by CreateStreamingNodes, so it
            // carries the stream's own rate and size.
            VWRegistryNode largestStreamingNode = inRegistryNode.SubNodes["StreamingNodes"].SubNodes["0"];

            double fps = 0;
            bool lowLatency = ((VideoInput)Parent).IsLowLatency(inRegistryNode.SubKeys["DefaultGop"].KeyValueInt);
            // Numerator and denominator are parsed as doubles and truncated to int, so values
            // stored with a decimal part still load.
            fps = this.GetFpsFromSkip((int)(double.Parse(largestStreamingNode.SubKeys["FpsNumerator"].KeyValueStr)), (int)(double.Parse(largestStreamingNode.SubKeys["FpsDenominator"].KeyValueStr)), lowLatency, ((VideoInput)Parent).Manufacturer, ((VideoInput)Parent).IpcamType, inRegistryNode.SubKeys["Format"].KeyValueStr);

            // The codec is parsed from the IpcamCodec text through EnumDescription.Parse.
            this.Codec = (Codecs)Tools.EnumDescription.Parse(typeof(Codecs), inRegistryNode.SubKeys["IpcamCodec"].KeyValueStr);

            FrameRate = (float)fps;
            if (largestStreamingNode.SubKeys.ContainsKey("Width") && largestStreamingNode.SubKeys.ContainsKey("Height"))
            {
                // Size is set only when both keys exist; otherwise the existing Resolution is
                // kept.
                this.Resolution.Width = int.Parse(largestStreamingNode.SubKeys["Width"].KeyValueStr);
                this.Resolution.Height = int.Parse(largestStreamingNode.SubKeys["Height"].KeyValueStr);
            }

            int bw = 0;
            // For analog inputs this undoes the split in CreateEncoderNodes: 800 + 300 + 100, plus
            // 0 for every later node, gives back 1200.
            foreach (KeyValuePair<string, VWRegistryNode> sn in inRegistryNode.SubNodes["EncoderNodes"].SubNodes)
            {
                bw += sn.Value.SubKeys["Bandwidth"].KeyValueInt;
            }
            Bandwidth = bw;

            LowLatencyEnabled = lowLatency;

            if (inRegistryNode.SubKeys.ContainsKey("IpcamRotation"))
            {
                // Rotation is optional; when it is absent the previous value is kept.
                Rotation = int.Parse(inRegistryNode.SubKeys["IpcamRotation"].KeyValueStr);
            }

            CompressionFactor = int.Parse(inRegistryNode.SubKeys["IpcamCompression"].KeyValueStr);

            // find and add any slave streams.
            foreach (KeyValuePair<string, VWRegistryNode> sn in configurationNode.SubNodes["Access Manager"].SubNodes["Video"].SubNodes)
            {
                // A slave is a sibling Video entry with the same trimmed PortManagerId and Master
                // 0; this stream's own entry is written with Master 1 and so is skipped.
                if (inRegistryNode.SubKeys["PortManagerId"].KeyValueStr.Trim().CompareTo(sn.Value.SubKeys["PortManagerId"].KeyValueStr.Trim()) == 0 &&
                    sn.Value.SubKeys["Master"].KeyValueInt == 0)
                {
                    // The list is created lazily, so it stays null when no slave is found.
                    if (SlaveStreams == null)
                    {
                        SlaveStreams = new List<SlaveStream>();
                    }
                    SlaveStream newSlaveStream = new SlaveStream();
                    newSlaveStream.Parent = this;
                    newSlaveStream.DeserializeRegistry(sn.Value);
                    SlaveStreams.Add(newSlaveStream);
                }
            }
        }

        /// <summary>
        /// Reads a remote stream from its Sources entry. Missing keys leave frame rate and size
        /// unchanged and set bandwidth to 0. Rotation and compression are reset to 0.
        /// </summary>
        private void DeserializeRemoteStream(VWRegistryNode inRegistryNode)
        {
            VWRegistryNode configurationNode = inRegistryNode.SuperNode.SuperNode;

            this.Codec = (Codecs)Tools.EnumDescription.Parse(typeof(Codecs), string.Empty);

            bool lowLatency = false;
            if (inRegistryNode.SubKeys.ContainsKey("FpsNumerator") &&
                inRegistryNode.SubKeys.ContainsKey("FpsDenominator") &&
                inRegistryNode.SubKeys.ContainsKey("Format"))
            {
                // Low latency is fixed at false here, so SVC inputs recover their rate from the
                // SVC16 table.
                this.FrameRate = (float)GetFpsFromSkip((int)(double.Parse(inRegistryNode.SubKeys["FpsNumerator"].KeyValueStr)), (int)(double.Parse(inRegistryNode.SubKeys["FpsDenominator"].KeyValueStr)), lowLatency, ((VideoInput)Parent).Manufacturer, ((VideoInput)Parent).IpcamType, inRegistryNode.SubKeys["Format"].KeyValueStr);
            }
            if (inRegistryNode.SubKeys.ContainsKey("Width") && inRegistryNode.SubKeys.ContainsKey("Height"))
            {
                this.Resolution.Width = int.Parse(inRegistryNode.SubKeys["Width"].KeyValueStr);
                this.Resolution.Height = int.Parse(inRegistryNode.SubKeys["Height"].KeyValueStr);
            }

            if (inRegistryNode.SubKeys.ContainsKey("Bandwidth"))
            {
                // This is the single bandwidth value that FillRegistrySourceNode wrote for the
                // entry.
                Bandwidth = int.Parse(inRegistryNode.SubKeys["Bandwidth"].KeyValueStr);
            }
            else
            {
                Bandwidth = 0;
            }

            Rotation = 0;
            CompressionFactor = 0;

            // find and add any slave streams.
            foreach (KeyValuePair<string, VWRegistryNode> sn in configurationNode.SubNodes["Sources"].SubNodes)
            {
                // Slave entries are Sources siblings with the same trimmed PortManagerId whose
                // Name contains the slave or low-bandwidth postfix, as GetSessionName produces for
                // slaves; entries without either postfix are skipped.
                if (inRegistryNode.SubKeys.ContainsKey("PortManagerId") &&
                    inRegistryNode.SubKeys["PortManagerId"].KeyValueStr.Trim().CompareTo(sn.Value.SubKeys["PortManagerId"].KeyValueStr.Trim()) == 0)
                {
                    if (sn.Value.SubKeys["Name"].KeyValueStr.Contains(PostfixValues.SlavePostfix) || sn.Value.SubKeys["Name"].KeyValueStr.Contains(PostfixValues.LowBandwidthPostfix))
                    {
                        if (SlaveStreams == null)
                        {
                            SlaveStreams = new List<SlaveStream>();
                        }
                        int sStreamNum;
                        if (int.TryParse(sn.Value.SubKeys["Name"].KeyValueStr.Substring( sn.Value.SubKeys["Name"].KeyValueStr.IndexOf(PostfixValues.SlavePostfix) + PostfixValues.SlavePostfix.Length + 1),out sStreamNum))
                        {
                            sStreamNum -= 1;
                        }
                        SlaveStream newSlaveStream = new SlaveStream();
                        newSlaveStream.Parent = this;
                        newSlaveStream.DeserializeRegistry(sn.Value);
                        SlaveStreams.Add(newSlaveStream);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one Sources entry: type LOCAL or NETWORK, the model for remote IP cameras, UDP
        /// protocol, address, port, tunnel port for remote inputs, the session name under two keys,
        /// format, GOP, the frame-rate pair, size, port manager id and bandwidth.
        /// </summary>
        private void FillRegistrySourceNode(VWRegistryNode inRegistryNode, SlaveStream slaveStream)
        {
            VideoInput inputSource = (VideoInput)Parent;
            bool isAlternate = IsAlternate;
            // The address is compared case-insensitively here, unlike the exact "localhost" test
            // in SerializeRegistry and GetSourceId.
            if (inputSource.Data.Address.ToLower().CompareTo("localhost") == 0)
            {
                inRegistryNode.AddSubKey("Type", "LOCAL");
            }
            else
            {
                inRegistryNode.AddSubKey("Type", "NETWORK");

                //add the model but only for non-vos-based.
                if (inputSource.Data.IpCamera != null)
                {
                    // The camera model is stored through Device.TranslateRegModelName.
                    inRegistryNode.AddSubKey("SourceModel", Device.TranslateRegModelName(inputSource.Data.IpCamera.Model));
                }
            }

            inRegistryNode.AddSubKey("Protocol", "UDP");
            inRegistryNode.AddSubKey("Address", inputSource.Data.Address);

            int adjustedPort = 0;

            if (slaveStream == null)
            {
                // Uses the same PortMapper call as the TcpPort key in the matching Access Manager
                // entry, so the two ports agree.
                adjustedPort = PortMapper.GetTcpPort(int.Parse(PortValues.VideoStartupPort), inputSource.Index, isAlternate);
            }
            else
            {
                adjustedPort = PortMapper.GetTcpPort(int.Parse(PortValues.VideoStartupPort), inputSource.Index, slaveStream.Index, isAlternate);
            }
            inRegistryNode.AddSubKey("Port", adjustedPort);

            if (inputSource.Data.Address.ToLower().CompareTo("localhost") != 0)
            {
                inRegistryNode.AddSubKey("TunnelPort", inputSource.Data.TunnelPort);
            }

            string sessionName = GetSessionName(slaveStream);
            inRegistryNode.AddSubKey("SessionName", sessionName);
            // Name repeats SessionName; DeserializeRemoteStream searches Name for the slave
            // postfix.
            inRegistryNode.AddSubKey("Name", sessionName);
            if (inputSource.Data.VideoFormat != VideoFormat.UNKNOWN)
            {
                inRegistryNode.AddSubKey("Format", inputSource.Data.VideoFormat.GetValue());
            }
            inRegistryNode.AddSubKey("GopSize", this.GopSize);

            int fpsNum = GetFpsNumerator();
            // A slave's own frame rate feeds the skip here, but the Bandwidth written below is
            // always this stream's value.
            int fpsDen = CalcFpsDenominator(slaveStream);
            // Both parts must be positive: a skip of -1 makes the denominator 0 and drops the
            // pair, and DeserializeRemoteStream then leaves FrameRate unchanged.
            if ((fpsNum > 0) && (fpsDen > 0))
            {
                inRegistryNode.AddSubKey("FpsNumerator", fpsNum);
                inRegistryNode.AddSubKey("FpsDenominator", fpsDen);
            }
            if (slaveStream == null)
            {
                if (resolution.Width > 0 && resolution.Height > 0)
                {
                    inRegistryNode.AddSubKey("Width", resolution.Width);
                    inRegistryNode.AddSubKey("Height", resolution.Height);
                }
            }
            else
            {
                if (resolution.Width > 0 && resolution.Height > 0)
                {
                    // A slave's entry carries the slave's own dimensions.
                    inRegistryNode.AddSubKey("Width", slaveStream.Resolution.Width);
                    inRegistryNode.AddSubKey("Height", slaveStream.Resolution.Height);
                }
            }
            inRegistryNode.AddSubKey("PortManagerId", GetPortManagerId());
            inRegistryNode.AddSubKey("PortId", "0");
            inRegistryNode.AddSubKey("Bandwidth", Bandwidth);

        }
        /// <summary>
        /// IP cameras get a single node "0" at full size. Other inputs get one node per scale (1,
        /// 2, 4) for a FULL resolution, two for CIF and one for QCIF, all with the same frame-rate
        /// pair; a width of 704, for example, gives 704, 352 and 176.
        /// </summary>
        private void CreateStreamingNodes(VWRegistryNode inRegistryNode, SlaveStream slaveStream)
        {
            VWRegistryNode streamingNodes = inRegistryNode.AddSubNode("StreamingNodes");

            int fpsNum = GetFpsNumerator();
            int fpsDen = CalcFpsDenominator(slaveStream);

            if (((VideoInput)Parent).Data.IpCamera != null)
            {
                // The size is written here without a positivity check.
                VWRegistryNode streamingNode1 = streamingNodes.AddSubNode("0");
                streamingNode1.AddSubKey("FpsNumerator", fpsNum);
                streamingNode1.AddSubKey("FpsDenominator", fpsDen);
                streamingNode1.AddSubKey("Width", (slaveStream == null ? resolution : slaveStream.Resolution).Width);
                streamingNode1.AddSubKey("Height", (slaveStream == null ? resolution : slaveStream.Resolution).Height);
                return;
            }
            List<int> sizes = new List<int>();
            sizes.Add(1);
            sizes.Add(2);
            sizes.Add(4);

            Resolutions res = Resolutions.FULL;
            if (slaveStream == null)
            {
                res = Resolution.GetResolution(resolution.Width, resolution.Height);
            }
            else
            {
                res = Resolution.GetResolution(slaveStream.Resolution.Width, slaveStream.Resolution.Height);
            }
            int max = sizes.Count;
            int min = 0;
            if (res == Resolutions.CIF)
            {
                max = 2;
            }
            else if (res == Resolutions.QCIF)
            {
                max = 1;
            }

            int index = 0;
            for (int i = min; i < max; ++i)
            {
                VWRegistryNode streamingNode = streamingNodes.AddSubNode(index.ToString());
                streamingNode.AddSubKey("FpsNumerator", fpsNum);
                streamingNode.AddSubKey("FpsDenominator", fpsDen);
                if (slaveStream == null)
                {
                    if (resolution.Width > 0 && resolution.Height > 0)
                    {
                        streamingNode.AddSubKey("Width", resolution.Width / sizes[i]);
                        streamingNode.AddSubKey("Height", resolution.Height / sizes[i]);
                    }
                }
                else
                {
                    if (resolution.Width > 0 && resolution.Height > 0)
                    {
                        streamingNode.AddSubKey("Width", slaveStream.Resolution.Width / sizes[i]);
                        streamingNode.AddSubKey("Height", slaveStream.Resolution.Height / sizes[i]);
                    }
                }
                ++index;
            }
        }
        /// <summary>
        /// Writes the encoder subnodes. The rate pair uses the skip computed from FrameRate, and a
        /// negative skip sets both numerator and denominator to 0. IP cameras get one node with
        /// this stream's resolution and full bandwidth, flagged as the encoder node.
        /// </summary>
        private void CreateEncoderNodes(VWRegistryNode inRegistryNode, SlaveStream slaveStream)
        {
            VWRegistryNode encoderNodes = inRegistryNode.AddSubNode("EncoderNodes");

            // Tell the encoder to some skipping for us
            int fpsNum = GetFpsNumerator();
            int fpsDen = GetFpsDenominator();
            int d = fpsDen;
            // Example: 30000/1001 rounds to 30 and 25/1 to 25; GetSkipValue divides this maximum
            // rate by FrameRate.
            int fps = (int)Math.Round((float)fpsNum / (float)fpsDen);
            int skipValue = GetSkipValue(FrameRate, fps);

            // Iif the skipValue returned is < 0..
            if (skipValue < 0)
            {
                // NOOP!!!
                fpsNum = fpsDen = 0;
            }
            else
            {
                // .. increase the FPSdenominator by 1 + the skipvalue returned.
                fpsDen *= (1 + GetSkipValue(FrameRate, fps));
            }

            if (((VideoInput)Parent).Data.IpCamera != null)
            {
                // The skip-adjusted pair is written only when both parts are positive.
                VWRegistryNode encoderNode = encoderNodes.AddSubNode("0");
                if ((fpsNum > 0) && (fpsDen > 0))
                {
                    encoderNode.AddSubKey("FpsNumerator", fpsNum);
                    encoderNode.AddSubKey("FpsDenominator", fpsDen);
                }

                if (resolution.Width > 0 && resolution.Height > 0)
                {
                    encoderNode.AddSubKey("Width", resolution.Width);
                    encoderNode.AddSubKey("Height", resolution.Height);
                }

                encoderNode.AddSubKey("EncoderNode", 1);
                // Reads the field directly, and the whole bandwidth goes to this one node.
                encoderNode.AddSubKey("Bandwidth", bandwidth);
                return;
            }
            // The analog grid uses denominators d, 2d, 4d and 8d from the base denominator before
            // any skip; the skip affects it only when a negative skip has zeroed fpsNum.
            List<int> fpsDEN = new List<int>();
            fpsDEN.Add(d);
            fpsDEN.Add(2 * d);
            fpsDEN.Add(4 * d);
            fpsDEN.Add(8 * d);

            int sDen = 0;
            List<int> sizes = new List<int>();
            sizes.Add(1);
            sizes.Add(2);
            sizes.Add(4);
            int i = 0;

            // Sizes come from the FULL resolution of the input's format (PAL_BGHI, otherwise
            // NTSC_M), not from this stream's Resolution.
            int width = Resolution.GetWidth(Resolutions.FULL);
            int height = 0;
            if (((VideoInput)Parent).Data.VideoFormat == VideoFormat.PAL_BGHI)
            {
                height = Resolution.GetHeight(Resolutions.FULL, VideoFormat.PAL_BGHI);
            }
            else
            {
                height = Resolution.GetHeight(Resolutions.FULL, VideoFormat.NTSC_M);
            }
            Resolutions res = Resolution.GetResolution(width, height);
            // i stays 0 when those dimensions map to FULL, giving 4 rates × 3 sizes = 12 nodes.
            if (res == Resolutions.CIF)
            {
                i = 1;
            }
            else if (res == Resolutions.QCIF)
            {
                i = 2;
            }

            List<int> bandwidths = new List<int>();
            // The three parts add back to bandwidth: for 1200 they are 1200 - 300 - 100 = 800,
            // then 300 and 100. The first part absorbs the integer rounding, so 1000 gives 667,
            // 250 and 83.
            bandwidths.Add(this.bandwidth - this.bandwidth / 4 - this.bandwidth / 12);
            bandwidths.Add(this.bandwidth / 4);
            bandwidths.Add(this.bandwidth / 12);

            int index = 0;
            for (; sDen < fpsDEN.Count; sDen++)
            {
                for (int j = i; j < sizes.Count; ++j)
                {
                    VWRegistryNode encoderNode = encoderNodes.AddSubNode((index).ToString());

                    encoderNode.AddSubKey("FpsNumerator", fpsNum);
                    encoderNode.AddSubKey("FpsDenominator", fpsDEN[sDen]);

                    encoderNode.AddSubKey("Width", width / sizes[j]);
                    encoderNode.AddSubKey("Height", height / sizes[j]);
                    // Only the first node is flagged as the encoder node.
                    if (index == 0)
                    {
                        encoderNode.AddSubKey("EncoderNode", 1);
                    }
                    else
                    {
                        encoderNode.AddSubKey("EncoderNode", 0);
                    }

                    // Nodes 0 to 2 take the share indexed by size j, and every later node gets 0,
                    // so only the first rate step carries bandwidth.
                    if (index < bandwidths.Count)
                    {
                        encoderNode.AddSubKey("Bandwidth", bandwidths[j]);
                    }
                    else
                    {
                        encoderNode.AddSubKey("Bandwidth", 0);
                    }
                    ++index;
                }
            }
        }
        /// <summary>
        /// VOS-based inputs get "&lt;SVC enum value&gt;.&lt;port id&gt;"; others delegate to
        /// VideoInput.GetPortManagerId. Each call goes through GetPortId, which assigns an id on
        /// first use.
        /// </summary>
        private string GetPortManagerId()
        {
            if (((VideoInput)Parent).IsVosBased())
            {
                return ((int)Manufacturers.SVC).ToString() + "." + GetPortId();
            }
            else
            {
                return VideoInput.GetPortManagerId(((VideoInput)Parent).IpcamType, ((VideoInput)Parent).Model, GetPortId());
            }
        }

        #region Time Length functions
        /// <summary>
        /// Each layer in the SVC estimate counts as the stream's configured bandwidth.
        /// </summary>
        private double ComputeBandwidthAVC()
        {
            return this.bandwidth;
        }

        /// <summary>
        /// Adds the stream bandwidth once per stored layer. A FULL stream with subscales counts
        /// full, CIF and QCIF, so 500 becomes 1500; CIF counts twice and QCIF once. Without
        /// subscales each resolution counts once, and any other resolution gives 0.
        /// </summary>
        private double ComputeBandwidthSVC(bool includeSubscales)
        {

            double bwPerFpsMax = 0;

            if (Resolution.GetResolution(resolution) == Resolutions.FULL)
            {
                bwPerFpsMax += ComputeBandwidthAVC();
            }

            if (Resolution.GetResolution(resolution) == Resolutions.CIF || (includeSubscales && Resolution.GetResolution(resolution) == Resolutions.FULL))
            {
                bwPerFpsMax += ComputeBandwidthAVC();
            }

            if (Resolution.GetResolution(resolution) == Resolutions.QCIF || (includeSubscales && (Resolution.GetResolution(resolution) == Resolutions.FULL || Resolution.GetResolution(resolution) == Resolutions.CIF)))
            {
                bwPerFpsMax += ComputeBandwidthAVC();
            }

            return bwPerFpsMax;
        }

        /// <summary>
        /// Both ASP estimates return the configured bandwidth unchanged.
        /// </summary>
        private double ComputeBandwidthASP_AXIS()
        {
            return this.Bandwidth;
        }

        private double ComputeBandwidthASP()
        {
            return this.Bandwidth;
        }

        private double ComputeBandwidthMJPEG()
        {
            // Reached from GetTimeLength for MJPEG streams on non-SVC inputs; callers receive a
            // plain Exception.
            throw new Exception("MJPEG not supported");
        }
        #endregion Time Length functions
        #endregion Registry functions

        /// <summary>
        /// Checks if the source has an activity detection processor.
        /// </summary>
        /// <returns><see cref="bool"/></returns>
        private bool VideoProccessorsHaveActivityDetection()
        {
            // A stream without a processor list counts as having no activity detection.
            if (VideoProcessors == null)
            {
                return false;
            }
            foreach (VideoProcessor vp in VideoProcessors)
            {
                if (vp.ProcessingType == VideoProcessingType.Ad)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
