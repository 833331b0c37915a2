using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UltraViewEVP.Configuration.Registry;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// The whole configuration of a recorder: its device, its video inputs and the files they
    /// need. It is the root of the XML and is exported to, and imported from, the registry node
    /// HKEY_LOCAL_MACHINE\SOFTWARE\CaldaRo.
    /// </summary>
    [XmlRoot("VwConfiguration")]
    public class VwConfiguration : IVwEntity, IEquatable<VwConfiguration>
    {
        #region Declarations
        private Device device = new Device();
        private List<VideoInput> videoInputs = new List<VideoInput>();
        private List<ExternalFile> fileList = new List<ExternalFile>();
        private string configurationToolVersion = string.Empty;
        private IVwEntity parent;
        private int lastIpPortId;
        private int lastAnalogPortId;
        // Remote port ids lie above 500, the ids PortMapper.IsPortIdLocal rejects.
        private int lastRemotePortId = PortMapper.VideoPortsSpace;
        private Dictionary<string, int> remotePortIds = new Dictionary<string, int>();
        #endregion

        #region Properties
        /// <summary>
        /// Version of the tool that wrote the registry. An empty version marks an old registry,
        /// whose recordings match by the old 125-port steps and whose video processors are not
        /// read.
        /// </summary>
        [XmlElement("ConfigurationToolVersion")]
        public string ConfigurationToolVersion
        {
            get { return configurationToolVersion; }
            set { configurationToolVersion = value; }
        }

        [XmlElement("Device")]
        public Device Device
        {
            get { return device; }
            set { device = value; }
        }

        [XmlArray("VideoInputList"), XmlArrayItem("VideoInput")]
        public List<VideoInput> VideoInputs
        {
            get { return videoInputs; }
            set { videoInputs = value; }
        }

        [XmlArray("FileList"), XmlArrayItem("File")]
        public List<ExternalFile> FileList
        {
            get { return fileList; }
            set { fileList = value; }
        }

        [XmlIgnore]
        public IVwEntity Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Last port id handed to a stream of an IP camera.
        /// </summary>
        [XmlIgnore]
        public int LastIpPortId
        {
            get { return lastIpPortId; }
            set { lastIpPortId = value; }
        }

        /// <summary>
        /// Last port id handed to a stream of an analog input.
        /// </summary>
        [XmlIgnore]
        public int LastAnalogPortId
        {
            get { return lastAnalogPortId; }
            set { lastAnalogPortId = value; }
        }

        /// <summary>
        /// Last Sources id handed to a remote input.
        /// </summary>
        [XmlIgnore]
        public int LastRemotePortId
        {
            get { return lastRemotePortId; }
            set { lastRemotePortId = value; }
        }

        /// <summary>
        /// Sources ids of the remote inputs, keyed "address:index+5001".
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, int> RemotePortIds
        {
            get { return remotePortIds; }
        }
        #endregion

        #region IVwEntity Members
        /// <summary>
        /// Links the device, then the inputs, whose recordings register their storages with the
        /// device's disk.
        /// </summary>
        public void RebuildHierarchy()
        {
            if (device != null)
            {
                device.Parent = this;
                device.RebuildHierarchy();
            }
            foreach (IVwEntity node in videoInputs)
            {
                node.Parent = this;
                node.RebuildHierarchy();
            }
            foreach (IVwEntity node in fileList)
            {
                node.Parent = this;
                node.RebuildHierarchy();
            }
        }

        /// <summary>
        /// Writes the device, the Access Manager and Sources nodes the inputs write into, then the
        /// inputs. RebuildHierarchy has to have run.
        /// </summary>
        public void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            try
            {
                device.SerializeRegistry(inRegistryNode);
                VWRegistryNode servicesNode = inRegistryNode.SubNodes["Surveillance Services"];
                servicesNode.AddSubNode("Access Manager");
                servicesNode.AddSubNode("Sources");
                foreach (VideoInput videoInput in videoInputs)
                {
                    videoInput.SerializeRegistry(inRegistryNode);
                }
            }
            catch (Exception e)
            {
                throw new Exception("[Xml2Reg] Generation of configuration", e);
            }
        }

        /// <summary>
        /// Reads the device first, as the inputs read its disk and network, then one input for
        /// each primary master Sources entry, and rebuilds the hierarchy.
        /// </summary>
        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            device = new Device();
            device.Parent = this;
            device.DeserializeRegistry(inRegistryNode);

            VWRegistryNode servicesNode = inRegistryNode.SubNodes["Surveillance Services"];
            configurationToolVersion = VWRegistryKey.GetKeyStrValue(servicesNode, "ConfigurationToolVersion");

            videoInputs = new List<VideoInput>();
            if (servicesNode.SubNodes.ContainsKey("Sources"))
            {
                foreach (VWRegistryNode source in servicesNode.SubNodes["Sources"].SubNodes.Values)
                {
                    string name = source.SubKeys["Name"].KeyValueStr;
                    if (!name.Contains(PostfixValues.AlternatePostfix) && !PortMapper.IsSlave(name) && !name.Contains(PostfixValues.LowBandwidthPostfix))
                    {
                        VideoInput videoInput = new VideoInput();
                        videoInput.Parent = this;
                        videoInput.DeserializeRegistry(source);
                        videoInputs.Add(videoInput);
                    }
                }
            }

            RebuildHierarchy();
        }
        #endregion

        #region Operators
        public static bool operator ==(VwConfiguration firstArg, VwConfiguration secondArg)
        {
            if (ReferenceEquals(firstArg, secondArg)) { return true; }

            if (ReferenceEquals(firstArg, null)) { return false; }
            if (ReferenceEquals(secondArg, null)) { return false; }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(VwConfiguration firstArg, VwConfiguration secondArg)
        {
            return !(firstArg == secondArg);
        }

        /// <summary>
        /// Compares the device, the inputs in order and the tool version. The file list and the
        /// port id counters are not part of the configuration the registry keeps.
        /// </summary>
        public bool Equals(VwConfiguration other)
        {
            if (Device == other.Device &&
                ConfigurationToolVersion == other.ConfigurationToolVersion &&
                VideoInputs.SequenceEqual(other.VideoInputs))
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is VwConfiguration)) { return false; }

            return Equals(obj as VwConfiguration);
        }

        public override int GetHashCode()
        {
            int hash = 11;
            hash = hash * 17 + Device.GetHashCode();
            hash = hash * 17 + ConfigurationToolVersion.GetHashCode();
            hash = hash * 17 + Comparers.GetContentHashCode(VideoInputs);
            return hash;
        }
        #endregion
    }
}
