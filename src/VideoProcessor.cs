/*
 * Represents one video processing stage of a stream source, with a name, a processing type, an
 * optional plug-in, an optional configuration file and a TCP output port. It writes itself to, and
 * reads itself from, a registry node tree. SerializeRegistry first builds a Video Processing
 * Manager entry from this object, from shared registry defaults and from its owning stream source,
 * video input and configuration. It then adds a Required Files node that the plug-in and
 * configuration fill. Serialization therefore needs the parent chain StreamSource, VideoInput,
 * VwConfiguration to be in place. Processors sort by name, ignoring case.
 */
#region Using Directives

using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using System.Globalization;
using UltraViewEVP.Tools;
using UltraViewEVP.Configuration.Registry;

#endregion

namespace UltraViewEVP.Vos
{
    public class VideoProcessor : IVwEntity, IEquatable<VideoProcessor>, IComparable<VideoProcessor>
    {
        #region Members

        string name;
        IVwEntity parent;

        VideoProcessingType processingType;

        VideoProcessingConfiguration processingConfiguration;
        VideoProcessingPlugIn processingPlugIn;

        int outputPort;

        #endregion

        #region Constructors

        /// <summary>
        /// Name starts empty and the type starts as None. The plug-in and configuration stay null
        /// until assigned, or until DeserializeRegistry finds non-empty keys for them.
        /// </summary>
        public VideoProcessor()
        {
            name = string.Empty;

            processingType = VideoProcessingType.None;
        }

        #endregion

        #region Implementation of IVwEntity

        [XmlElement("Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlElement("Type")]
        public VideoProcessingType ProcessingType
        {
            get { return processingType; }
            set { processingType = value; }
        }

        [XmlElement("Plugin")]
        public VideoProcessingPlugIn ProcessingPlugIn
        {
            get { return processingPlugIn; }
            set { processingPlugIn = value; }
        }

        [XmlElement("Configuration")]
        public VideoProcessingConfiguration ProcessingConfiguration
        {
            get { return processingConfiguration; }
            set { processingConfiguration = value; }
        }

        [XmlElement("OutputPort")]
        public int OutputPort
        {
            get { return outputPort; }
            set { outputPort = value; }
        }

        #region IVwEntity Members

        /// <summary>
        /// Excluded from XML and set by the owner. Serialization casts it to StreamSource and its
        /// ancestors to VideoInput and VwConfiguration.
        /// </summary>
        [XmlIgnore]
        public IVwEntity Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Builds a predicate for list searches such as List.Find. The Name match is exact and
        /// case-sensitive, unlike the ordering used by CompareTo.
        /// </summary>
        public static Predicate<VideoProcessor> CompareVideoProcessor(string nameToFind)
        {
            return delegate(VideoProcessor processor)
            {
                return processor.Name == nameToFind;
            };
        }

        public static bool operator ==(VideoProcessor firstArg, VideoProcessor secondArg)
        {
            if (ReferenceEquals(firstArg, secondArg)) { return true; }

            if (ReferenceEquals(firstArg, null)) { return false; }
            if (ReferenceEquals(secondArg, null)) { return false; }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(VideoProcessor firstArg, VideoProcessor secondArg)
        {
            return !(firstArg == secondArg);
        }

        /// <summary>
        /// Points the plug-in and configuration back at this processor; either one is skipped when
        /// null.
        /// </summary>
        public void RebuildHierarchy()
        {
            if (ProcessingPlugIn != null)
            {
                ProcessingPlugIn.Parent = this;
            }

            if (ProcessingConfiguration != null)
            {
                ProcessingConfiguration.Parent = this;
            }
        }

        /// <summary>
        /// FillRegistryProcessingPlugin casts Parent and its ancestors, so serialization throws
        /// unless Parent is a StreamSource under a VideoInput under a VwConfiguration.
        /// </summary>
        public void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            // Build VideoProcessingManager key
            BuildVideoProcessingManager(inRegistryNode);

            // Add Required Files Registry Node
            VWRegistryNode reqFilesNode = inRegistryNode.AddSubNode("Required Files");

            // The plug-in and the configuration each write their own entries under Required Files,
            // and only when they are present.
            if (ProcessingPlugIn != null)
            {
                ProcessingPlugIn.SerializeRegistry(reqFilesNode);
            }

            if (ProcessingConfiguration != null)
            {
                ProcessingConfiguration.SerializeRegistry(reqFilesNode);
            }
        }

        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            // The node's own name becomes Name, matching the sub-node named after Name that
            // BuildVideoProcessingManager creates.
            Name = inRegistryNode.Name;

            // PluginType holds the description text written by EnumDescription.GetValue, parsed
            // back here into VideoProcessingType.
            ProcessingType = (VideoProcessingType)EnumDescription.Parse(typeof(VideoProcessingType),
                                                          inRegistryNode.SubKeys["PluginType"].KeyValueStr, false);

            // An empty Plugin key means there is no plug-in. Otherwise a plug-in is created, given
            // this processor as its Parent before loading, and then filled from the same node.
            if (!string.IsNullOrEmpty(inRegistryNode.SubKeys["Plugin"].KeyValue.ToString()))
            {
                processingPlugIn = new VideoProcessingPlugIn();
                processingPlugIn.Parent = this;
                processingPlugIn.DeserializeRegistry(inRegistryNode);
            }

            if (!string.IsNullOrEmpty(inRegistryNode.SubKeys["Config"].KeyValue.ToString()))
            {
                ProcessingConfiguration = new VideoProcessingConfiguration();
                ProcessingConfiguration.Parent = this;
                processingConfiguration.DeserializeRegistry(inRegistryNode);
            }

            // TcpPort is the key under which FillRegistryProcessingPlugin writes OutputPort.
            OutputPort = inRegistryNode.SubKeys["TcpPort"].KeyValueInt;
        }

        #endregion IVwEntity Members

        #region Implementation of IEquatable<VideoProcessor>

        /// <summary>
        /// Name, port, type, configuration and plug-in must all match; Parent is not compared.
        /// </summary>
        public bool Equals(VideoProcessor other)
        {
            if (Name == other.Name &&
                OutputPort == other.OutputPort &&
                ProcessingConfiguration == other.ProcessingConfiguration &&
                ProcessingPlugIn == other.ProcessingPlugIn &&
                ProcessingType == other.ProcessingType)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            // If parameter cannot be cast to VideoProcessor return false.
            VideoProcessor p = obj as VideoProcessor;
            if ((object)p == null)
            {
                return false;
            }

            // Return true if the fields match:
            return Equals(obj as VideoProcessor);
        }

        /// <summary>
        /// The optional configuration and plug-in each skip their step when null instead of adding
        /// a value.
        /// </summary>
        public override int GetHashCode()
        {
            int rValue = 11;
            rValue = rValue * 17 + Name.GetHashCode();
            rValue = rValue * 17 + OutputPort.GetHashCode();
            if (ProcessingConfiguration != null)
            {
                rValue = rValue * 17 + ProcessingConfiguration.GetHashCode();
            }
            if (ProcessingPlugIn != null)
            {
                rValue = rValue * 17 + ProcessingPlugIn.GetHashCode();
            }
            rValue = rValue * 17 + ProcessingType.GetHashCode();

            return rValue;
        }

        #endregion Implementation of IEquatable<VideoProcessor>

        /// <summary>
        /// Orders by name case-insensitively in the current culture, so "alpha" sorts before
        /// "Beta". A null argument throws instead of sorting first.
        /// </summary>
        public int CompareTo(VideoProcessor other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            return string.Compare(Name, other.Name, StringComparison.CurrentCultureIgnoreCase);
        }
        #endregion Implementation of IVwEntity

        #region Private Helpers

        /// <summary>
        /// This processor's keys live in a sub-node named after Name, inside Video Processing
        /// Manager.
        /// </summary>
        void BuildVideoProcessingManager(VWRegistryNode inRegistryNode)
        {
            VWRegistryNode videoProcessingManagerNode = inRegistryNode.AddSubNode("Video Processing Manager");
            VWRegistryNode pluginNameNode = videoProcessingManagerNode.AddSubNode(Name);

            FillRegistryProcessingPlugin(pluginNameNode);
        }

        void FillRegistryProcessingPlugin(VWRegistryNode inRegistryNode)
        {
            // The alternate flag of the owning stream source selects the port id, the TCP port and
            // the session-name suffix below.
            bool isAlternate = ((StreamSource)Parent).IsAlternate;

            if (ProcessingConfiguration != null)
            {
                // Only the file name is stored; for example, "C:\plugins\track.cfg" becomes
                // "track.cfg". An empty value marks no configuration, which DeserializeRegistry
                // treats as absent.
                inRegistryNode.AddSubKey("Config", Path.GetFileName(ProcessingConfiguration.FileName));
            }
            else
            {
                inRegistryNode.AddSubKey("Config", string.Empty);
            }

            // Defaults are read as strings and parsed with the invariant culture. IpmGroupAddress
            // stays a string, and it and UdpEnable come from the Video Stream Manager section.
            inRegistryNode.AddSubKey("DebugFlags",
                                     int.Parse(VWRegistry.GetDefault(VWRegistry.Section.VIDEO_PROCESSING_MANAGER, "DebugFlags"),
                                     CultureInfo.InvariantCulture));

            inRegistryNode.AddSubKey("IpmEnable",
                                     int.Parse(VWRegistry.GetDefault(VWRegistry.Section.VIDEO_PROCESSING_MANAGER, "IpmEnable"),
                                     CultureInfo.InvariantCulture));

            inRegistryNode.AddSubKey("IpmGroupAddress",
                                     VWRegistry.GetDefault(VWRegistry.Section.VIDEO_STREAM_MANAGER, "IpmGroupAddress"));

            inRegistryNode.AddSubKey("IpmInterface",
                                     int.Parse(VWRegistry.GetDefault(VWRegistry.Section.VIDEO_PROCESSING_MANAGER, "IpmInterface"),
                                     CultureInfo.InvariantCulture));

            inRegistryNode.AddSubKey("IpmPort",
                                     int.Parse(VWRegistry.GetDefault(VWRegistry.Section.VIDEO_PROCESSING_MANAGER, "IpmPort"),
                                     CultureInfo.InvariantCulture));

            inRegistryNode.AddSubKey("IpmPrecedence",
                                     int.Parse(VWRegistry.GetDefault(VWRegistry.Section.VIDEO_PROCESSING_MANAGER, "IpmPrecedence"),
                                     CultureInfo.InvariantCulture));

            inRegistryNode.AddSubKey("IpmTtl",
                                     int.Parse(VWRegistry.GetDefault(VWRegistry.Section.VIDEO_PROCESSING_MANAGER, "IpmTtl"),
                                     CultureInfo.InvariantCulture));

            if (ProcessingPlugIn != null)
            {
                inRegistryNode.AddSubKey("Plugin", Path.GetFileName(ProcessingPlugIn.FileName));
            }
            else
            {
                inRegistryNode.AddSubKey("Plugin", string.Empty);
            }

            inRegistryNode.AddSubKey("PluginType", EnumDescription.GetValue(ProcessingType));

            inRegistryNode.AddSubKey("TcpPort", OutputPort);

            inRegistryNode.AddSubKey("UdpEnable",
                                     int.Parse(VWRegistry.GetDefault(VWRegistry.Section.VIDEO_STREAM_MANAGER, "UdpEnable"),
                                     CultureInfo.InvariantCulture));

            inRegistryNode.AddSubKey("UdpInterface",
                                     int.Parse(VWRegistry.GetDefault(VWRegistry.Section.VIDEO_PROCESSING_MANAGER, "UdpInterface"),
                                     CultureInfo.InvariantCulture));

            inRegistryNode.AddSubKey("UdpPrecedence",
                                     int.Parse(VWRegistry.GetDefault(VWRegistry.Section.VIDEO_PROCESSING_MANAGER, "UdpPrecedence"),
                                     CultureInfo.InvariantCulture));

            inRegistryNode.AddSubKey("UdpSourcePort",
                                     int.Parse(VWRegistry.GetDefault(VWRegistry.Section.VIDEO_PROCESSING_MANAGER, "UdpSourcePort"),
                                     CultureInfo.InvariantCulture));

            // The id from PortMapper is kept for local inputs; remote inputs take an id from the
            // configuration's RemotePortIds table instead.
            int id = PortMapper.CalculateVideoPortId(((VideoInput)Parent.Parent).Index, isAlternate);
            // The key combines the input address with its index offset by FIRST_VIDEO_PORT. It
            // does not include isAlternate, so the main and alternate streams of one remote input
            // share an id.
            string key = ((VideoInput)Parent.Parent).Data.Address + ":" + (((VideoInput)Parent.Parent).Index + PortMapper.FIRST_VIDEO_PORT).ToString();

            // The "localhost" match ignores letter case, so "LocalHost" also counts as local.
            if (string.Compare(((VideoInput)Parent.Parent).Data.Address, "localhost", StringComparison.OrdinalIgnoreCase) != 0)
            {
                if (((VwConfiguration)Parent.Parent.Parent).RemotePortIds.ContainsKey(key))
                {
                    id = ((VwConfiguration)Parent.Parent.Parent).RemotePortIds[key];
                }
                else
                {
                    // An unseen key takes the next counter value and records it, so later calls
                    // reuse that id. For example, with LastRemotePortId at 4, a new key gets 5 and
                    // the counter becomes 5.
                    id = ++((VwConfiguration)Parent.Parent.Parent).LastRemotePortId;
                    ((VwConfiguration)Parent.Parent.Parent).RemotePortIds.Add(key, ((VwConfiguration)Parent.Parent.Parent).LastRemotePortId);
                }
            }

            // Built from the VideoStartupPort base, the input index and the alternate flag; the
            // result feeds both VideoInputId and VideoInputPort.
            int port = PortMapper.GetTcpPort(int.Parse(PortValues.VideoStartupPort, CultureInfo.InvariantCulture),
                                             ((VideoInput)Parent.Parent).Index, isAlternate);

            inRegistryNode.AddSubKey("SourceId", id);
            inRegistryNode.AddSubKey("VideoInputId", PortMapper.GetVideoInputName(((VideoInput)Parent.Parent).Data.Name, port));

            // A local input is advertised with the device's own network address instead of
            // "localhost".
            if (string.Compare(((VideoInput)Parent.Parent).Data.Address, "localhost", StringComparison.OrdinalIgnoreCase) == 0)
            {
                inRegistryNode.AddSubKey("VideoInputAddress", ((VwConfiguration)Parent.Parent.Parent).Device.Network.Address);
            }
            else
            {
                inRegistryNode.AddSubKey("VideoInputAddress", ((VideoInput)Parent.Parent).Data.Address);
            }

            // Spaces in the input name become underscores; for example, "Front Door" gives
            // "Front_Door". The alternate stream also gets AlternatePostfix appended.
            if (isAlternate)
            {
                inRegistryNode.AddSubKey("VideoInputSessionName",
                    ((VideoInput)Parent.Parent).Data.Name.Replace(" ", "_") + PostfixValues.AlternatePostfix);
            }
            else
            {
                inRegistryNode.AddSubKey("VideoInputSessionName", ((VideoInput)Parent.Parent).Data.Name.Replace(" ", "_"));
            }

            inRegistryNode.AddSubKey("VideoInputPort", port);

            // The format key is written only when the format is known; UNKNOWN leaves it out.
            if (((VideoInput)Parent.Parent).Data.VideoFormat != VideoFormat.UNKNOWN)
            {
                inRegistryNode.AddSubKey("VideoInputFormat", EnumDescription.GetValue(((VideoInput)Parent.Parent).Data.VideoFormat));
            }

            // Width and height are written together, and only when both are positive; a resolution
            // with either side at 0 writes neither key.
            if (((StreamSource)Parent).Resolution.Width > 0 && ((StreamSource)Parent).Resolution.Height > 0)
            {
                inRegistryNode.AddSubKey("VideoInputWidth", ((StreamSource)Parent).Resolution.Width);
                inRegistryNode.AddSubKey("VideoInputHeight", ((StreamSource)Parent).Resolution.Height);
            }
        }

        #endregion
    }
}
