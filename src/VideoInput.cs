using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Tools;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// One video input of the device: an analog input encoded by the device itself, or an IP
    /// camera, at "localhost" or on a remote device. It has a primary stream, may have an
    /// alternate one, and its Recording files the streams on the device's disk.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class VideoInput : IVwEntity, IEquatable<VideoInput>
    {
        #region Declarations
        /// <summary>
        /// The camera types an input can have, with their makers. An analog input has the type
        /// "SVC", the device's own encoder.
        /// </summary>
        public static readonly Dictionary<string, Manufacturers> SupportedManufacturers = new Dictionary<string, Manufacturers>
        {
            { "SVC", Manufacturers.SVC },
            { "GE", Manufacturers.GE },
            { "GE IP Camera (CamPlus)", Manufacturers.GE },
            { "GE IP Camera (CamPlus 2)", Manufacturers.GE },
            { "GE IP Camera (CamPlus VGA)", Manufacturers.GE },
            { "AXIS", Manufacturers.AXIS },
            { "PANASONIC", Manufacturers.PANASONIC },
            { "ACTI", Manufacturers.ACTI },
            { "PSIA", Manufacturers.PSIA }
        };

        private IVwEntity parent;
        private int index;
        private VideoInputData data = new VideoInputData();
        private PtzControl ptzController;
        private StreamSource primaryStream;
        private StreamSource alternateStream;
        private Recording recording;
        #endregion

        #region Properties
        [XmlIgnore]
        public IVwEntity Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        [XmlElement("Index")]
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        [XmlElement("Data")]
        public VideoInputData Data
        {
            get { return data; }
            set { data = value; }
        }

        [XmlElement("PtzControl")]
        public PtzControl PtzController
        {
            get { return ptzController; }
            set { ptzController = value; }
        }

        [XmlElement("PrimaryStream")]
        public StreamSource PrimaryStream
        {
            get { return primaryStream; }
            set { primaryStream = value; }
        }

        [XmlElement("AlternateStream")]
        public StreamSource AlternateStream
        {
            get { return alternateStream; }
            set { alternateStream = value; }
        }

        /// <summary>
        /// Null when nothing is recorded.
        /// </summary>
        [XmlElement("Recording")]
        public Recording Recording
        {
            get { return recording; }
            set { recording = value; }
        }

        /// <summary>
        /// The primary stream, then the alternate one when there is one.
        /// </summary>
        [XmlIgnore]
        public List<StreamSource> Streams
        {
            get
            {
                List<StreamSource> streams = new List<StreamSource>();
                if (primaryStream != null)
                {
                    streams.Add(primaryStream);
                }
                if (alternateStream != null)
                {
                    streams.Add(alternateStream);
                }
                return streams;
            }
        }

        [XmlIgnore]
        public Manufacturers Manufacturer
        {
            get { return data.IpCamera != null ? data.IpCamera.Manufacturer : Manufacturers.SVC; }
        }

        /// <summary>
        /// The camera's model, or for an analog input the device's model in its registry form.
        /// </summary>
        [XmlIgnore]
        public string Model
        {
            get
            {
                if (data.IpCamera != null)
                {
                    return data.IpCamera.Model;
                }
                return Device.TranslateRegModelName(((VwConfiguration)parent).Device.General.Model);
            }
        }

        /// <summary>
        /// The camera's type, a key of SupportedManufacturers.
        /// </summary>
        [XmlIgnore]
        public string IpcamType
        {
            get { return data.IpCamera != null ? data.IpCamera.Family : "SVC"; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// True when the device's own encoder makes the streams: an analog input or an SVC camera.
        /// </summary>
        public bool IsVosBased()
        {
            return Manufacturer == Manufacturers.SVC;
        }

        public bool IsLowLatency(int gopSize)
        {
            return PortMapper.IsLowLatency(gopSize, Manufacturer, Model);
        }

        /// <summary>
        /// The camera's frame group; an input without camera takes the default of an SVC one.
        /// </summary>
        public int GetGopSize(bool isLowLatency, float frameRate)
        {
            IpCamera camera = data.IpCamera != null ? data.IpCamera : new IpCamera();
            return camera.GetGopSize(isLowLatency, frameRate);
        }

        /// <summary>
        /// The maker's number, a dot and the port id, e.g. "5.2" for the AXIS stream of port id 2.
        /// </summary>
        public static string GetPortManagerId(string ipcamType, string model, int portId)
        {
            return ((int)SupportedManufacturers[ipcamType]).ToString() + "." + portId.ToString();
        }
        #endregion

        #region IVwEntity Members
        /// <summary>
        /// Links the streams, the PTZ controller and the recording, marks the alternate stream
        /// and starts activity detection on the primary stream when it is enabled. Export and
        /// GetTimeLength need it to have run.
        /// </summary>
        public void RebuildHierarchy()
        {
            foreach (StreamSource stream in Streams)
            {
                stream.Parent = this;
                stream.IsAlternate = ReferenceEquals(stream, alternateStream);
                // As after an XML load, a stream without slaves or processors has empty lists;
                // the export counts the processors.
                if (stream.SlaveStreams == null)
                {
                    stream.SlaveStreams = new List<SlaveStream>();
                }
                if (stream.VideoProcessors == null)
                {
                    stream.VideoProcessors = new List<VideoProcessor>();
                }
                stream.RebuildHierarchy();
            }
            if (data.ActivityDetectionEnabled && primaryStream != null)
            {
                primaryStream.AddActivityDetection();
            }
            if (ptzController != null)
            {
                ptzController.Parent = this;
                ptzController.RebuildHierarchy();
            }
            if (recording != null)
            {
                recording.Parent = this;
                recording.RebuildHierarchy();
            }
        }

        /// <summary>
        /// Expects the node that holds "Surveillance Services", with its Access Manager and
        /// Sources nodes already added.
        /// </summary>
        public void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            try
            {
                VWRegistryNode servicesNode = inRegistryNode.SubNodes["Surveillance Services"];
                // A local input's streams write into their Access Manager entries, which have to
                // exist first.
                if (data.Address == "localhost")
                {
                    foreach (StreamSource stream in Streams)
                    {
                        servicesNode.SubNodes["Access Manager"].AddSubNode("Video").AddSubNode(stream.GetSessionName(null));
                    }
                }
                foreach (StreamSource stream in Streams)
                {
                    stream.SerializeRegistry(servicesNode);
                }
                if (data.PtzEnabled)
                {
                    ptzController.SerializeRegistry(inRegistryNode);
                }
            }
            catch (Exception e)
            {
                throw new Exception("[Xml2Reg] Generation of video input " + data.Name, e);
            }
        }

        /// <summary>
        /// Reads the input from its primary Sources entry. The streams of a local input come from
        /// its Access Manager entries, of a remote one from the Sources entry, and the recording
        /// takes the disk's storages of the entry's spot id.
        /// </summary>
        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            try
            {
                VWRegistryNode servicesNode = inRegistryNode.SuperNode.SuperNode;
                VWRegistryNode alternateNode = null;
                VWRegistryNode primaryNode = inRegistryNode;

                index = PortMapper.CalculateVideoInputIndex(inRegistryNode.SubKeys["Port"].KeyValueInt);
                data = new VideoInputData();
                data.Name = inRegistryNode.SubKeys["Name"].KeyValueStr;
                data.Address = inRegistryNode.SubKeys["Address"].KeyValueStr;
                if (inRegistryNode.SubKeys.ContainsKey("Format"))
                {
                    data.VideoFormat = (VideoFormat)EnumDescription.Parse(typeof(VideoFormat), inRegistryNode.SubKeys["Format"].KeyValueStr);
                }

                if (data.Address == "localhost")
                {
                    VWRegistryNode videoNode = servicesNode.SubNodes["Access Manager"].SubNodes["Video"];
                    primaryNode = videoNode.SubNodes[data.Name];
                    videoNode.SubNodes.TryGetValue(data.Name + PostfixValues.AlternatePostfix, out alternateNode);
                    if (primaryNode.SubKeys["IpcamAddress"].KeyValueStr != "NONE")
                    {
                        data.IpCamera = new IpCamera();
                        data.IpCamera.Family = primaryNode.SubKeys["IpcamType"].KeyValueStr;
                        data.IpCamera.Manufacturer = SupportedManufacturers[data.IpCamera.Family];
                        data.IpCamera.Model = primaryNode.SubKeys["IpcamModel"].KeyValueStr;
                        data.IpCamera.Address = primaryNode.SubKeys["IpcamAddress"].KeyValueStr;
                        data.IpCamera.Username = primaryNode.SubKeys["IpcamUsername"].KeyValueStr;
                        data.IpCamera.Password = primaryNode.SubKeys["IpcamPassword"].KeyValueStr;
                    }
                    DeserializePtz(servicesNode, primaryNode.SubKeys["PtzPort"].KeyValueInt);
                }
                else
                {
                    data.TunnelPort = inRegistryNode.SubKeys["TunnelPort"].KeyValueInt;
                    // A remote camera is known by its model and by the maker's number that heads
                    // its PortManagerId; its credentials are not stored.
                    if (inRegistryNode.SubKeys.ContainsKey("SourceModel"))
                    {
                        string portManagerId = inRegistryNode.SubKeys["PortManagerId"].KeyValueStr;
                        data.IpCamera = new IpCamera();
                        data.IpCamera.Manufacturer = (Manufacturers)int.Parse(portManagerId.Substring(0, portManagerId.IndexOf('.')));
                        foreach (KeyValuePair<string, Manufacturers> type in SupportedManufacturers)
                        {
                            if (type.Value == data.IpCamera.Manufacturer)
                            {
                                data.IpCamera.Family = type.Key;
                                break;
                            }
                        }
                        data.IpCamera.Model = Device.TranslateXmlModelName(inRegistryNode.SubKeys["SourceModel"].KeyValueStr, data.VideoFormat.ToString());
                        data.IpCamera.Address = data.Address;
                    }
                }

                primaryStream = new StreamSource();
                primaryStream.Parent = this;
                primaryStream.DeserializeRegistry(primaryNode);
                alternateStream = null;
                if (alternateNode != null)
                {
                    alternateStream = new StreamSource();
                    alternateStream.Parent = this;
                    alternateStream.IsAlternate = true;
                    alternateStream.DeserializeRegistry(alternateNode);
                }

                recording = null;
                if (((VwConfiguration)parent).Device.DiskSpace != null)
                {
                    recording = new Recording();
                    recording.Parent = this;
                    recording.DeserializeRegistry(inRegistryNode);
                    if (recording.ReferencedStorages.Count == 0)
                    {
                        recording = null;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("[Reg2Xml] Fill video input node", e);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Takes the PTZ camera of "Com Port Manager\Cameras" that listens on the input's PTZ port.
        /// </summary>
        private void DeserializePtz(VWRegistryNode servicesNode, int ptzPort)
        {
            ptzController = null;
            if (!servicesNode.SubNodes.ContainsKey("Com Port Manager") || !servicesNode.SubNodes["Com Port Manager"].SubNodes.ContainsKey("Cameras"))
            {
                return;
            }
            foreach (VWRegistryNode camera in servicesNode.SubNodes["Com Port Manager"].SubNodes["Cameras"].SubNodes.Values)
            {
                if (camera.SubKeys["TcpPort"].KeyValueInt == ptzPort)
                {
                    ptzController = new PtzControl();
                    ptzController.Parent = this;
                    ptzController.DeserializeRegistry(camera);
                    data.PtzEnabled = true;
                    break;
                }
            }
        }
        #endregion

        #region Operators
        public static bool operator ==(VideoInput firstArg, VideoInput secondArg)
        {
            if (ReferenceEquals(firstArg, secondArg)) { return true; }

            if (ReferenceEquals(firstArg, null)) { return false; }
            if (ReferenceEquals(secondArg, null)) { return false; }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(VideoInput firstArg, VideoInput secondArg)
        {
            return !(firstArg == secondArg);
        }

        public bool Equals(VideoInput other)
        {
            if (Index == other.Index &&
                Data == other.Data &&
                PtzController == other.PtzController &&
                PrimaryStream == other.PrimaryStream &&
                AlternateStream == other.AlternateStream &&
                Recording == other.Recording)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is VideoInput)) { return false; }

            return Equals(obj as VideoInput);
        }

        /// <summary>
        /// Null members are skipped rather than hashed.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 11;
            hash = hash * 17 + Index.GetHashCode();
            hash = hash * 17 + Data.GetHashCode();
            if (PtzController != null)
            {
                hash = hash * 17 + PtzController.GetHashCode();
            }
            if (PrimaryStream != null)
            {
                hash = hash * 17 + PrimaryStream.GetHashCode();
            }
            if (AlternateStream != null)
            {
                hash = hash * 17 + AlternateStream.GetHashCode();
            }
            return hash;
        }
        #endregion
    }
}
