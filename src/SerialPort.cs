/*
 * Models one serial port of a device (its index, port name, device type, line type and line
 * settings) and writes it into the registry along with the PTZ camera entries that depend on it.
 * SerializeRegistry reaches the device through Parent and the whole configuration through
 * Parent.Parent. It scans the video inputs twice: once to find an IP camera whose PTZ controller
 * uses this port, and once to emit a Cameras node. Registry TCP ports are the index plus a startup
 * port, which DeserializeRegistry and PtzControl subtract again. Equality covers every setting
 * except Parent, while ordering uses Index alone.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Tools;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// IComparable orders ports by Index, so sorting a list of ports puts them in index order.
    /// </summary>
    public class SerialPort : IVwEntity, IEquatable<SerialPort>, IComparable<SerialPort>
    {
		#region Enumerations
		/// <summary>
		/// Member names are written as the Parity registry value and parsed back from it.
		/// </summary>
		public enum ParityType
		{
			E,
			O,
			N
		}

		/// <summary>
		/// This enum is written through EnumDescription.GetValue and read through
		/// EnumDescription.Parse, unlike the other enums here, which are written with ToString.
		/// </summary>
		public enum SerialDeviceType
		{
			DIO_COM, 
			DIO_USB, 
			DIO_IP,
            /// <summary>
            /// UNDEFINED maps to an empty XML value and also carries an empty StringValue.
            /// </summary>
            [XmlEnum("")]
            [StringValue("")]
            UNDEFINED
		}

		/// <summary>
		/// Member names become the PortId registry value.
		/// </summary>
		public enum SerialPortType
		{
			COM1,
			COM2,
			COM3
		}

		/// <summary>
		/// Member names become the PortType registry value.
		/// </summary>
		public enum SerialControlType
		{
			RS232, 
			RS485, 
			RS422
		}
        #endregion

        #region Variables
        private int index;
        private SerialPortType type;
        private SerialDeviceType deviceType;
        private SerialControlType controlType;
        private int baudRate;
        private int dataBits;
        private ParityType parity;
        private int stopBits;
        private int flowControl;
        private IVwEntity parent;
        #endregion

        #region Properties

        [XmlElement("Index")]
        public int Index 
        { 
            get { return index; }
            set { index = value; }
        }

        [XmlElement("Type")]
        public SerialPortType Type {
            get { return type; }
            set { type = value; }
        }

        [XmlElement("DeviceType")]
        public SerialDeviceType DeviceType {
            get { return deviceType; }
            set { deviceType = value; }
        }

        [XmlElement("ControlType")]
        public SerialControlType ControlType{
            get { return controlType; }
            set { controlType = value; }
        }

        [XmlElement("BaudRate")]
        public int BaudRate {
            get { return baudRate; }
            set { baudRate = value; }
        }

        [XmlElement("DataBits")]
        public int DataBits {
            get { return dataBits; }
            set { dataBits = value; }
        }

        [XmlElement("Parity")]
        public ParityType Parity {
            get { return parity; }
            set { parity = value; }
        }

        [XmlElement("StopBits")]
        public int StopBits {
            get { return stopBits; }
            set { stopBits = value; }
        }

        [XmlElement("FlowControl")]
        public int FlowControl {
            get { return flowControl; }
            set { flowControl = value; }
        }

        [XmlIgnore]
        public IVwEntity Parent {
            get { return parent; }
            set { parent = value; }
        }
        #endregion
        #region Methods

        public void RebuildHierarchy() 
        {
        }

        /// <summary>
        /// Needs Parent to be a Device whose Parent is a VwConfiguration; otherwise the casts throw
        /// and the catch below wraps the error. It writes this port under a Ports subnode. Then, if
        /// any video input has PTZ enabled, it writes a Cameras subnode with one entry per distinct
        /// PTZ index.
        /// </summary>
        public void SerializeRegistry(VWRegistryNode inRegistryNode) 
        {
            try {
                VWRegistryNode comPortManagerRegNode = inRegistryNode.AddSubNode("Ports");
                VideoInput ctlrAssociatedWithThisComPort = null;
                bool isComPortUsedByCamera = false;
                // Only PTZ-enabled inputs with an IP camera count here, and the first one whose
                // controller points at this port's Index is used.
                foreach (VideoInput videoInput in ((VwConfiguration)Parent.Parent).VideoInputs)
                {
                    if (videoInput.Data.PtzEnabled && videoInput.Data.IpCamera != null)
                    {
                        if (videoInput.PtzController.SerialPortIndex == this.Index)
                        {
                            isComPortUsedByCamera = true;
                            ctlrAssociatedWithThisComPort = videoInput;
                            break;
                        }
                    }
                }

                // The node name is the device name, an underscore and the index, so a device named
                // Host with Index 2 gives Host_2. PTZ camera entries refer to the port by this
                // same string.
                VWRegistryNode comPortRegNode = comPortManagerRegNode.AddSubNode(((Device)Parent).General.Name + "_" + this.Index.ToString());

                // A matched IP camera supplies its manufacturer only when the port is a DIO_IP
                // device. Every other case records AXIS.
                if (isComPortUsedByCamera && this.DeviceType == SerialDeviceType.DIO_IP)
                    comPortRegNode.AddSubKey("CameraType", ctlrAssociatedWithThisComPort.Data.IpCamera.Manufacturer.ToString());
                else
                    comPortRegNode.AddSubKey("CameraType", "AXIS");
   
                comPortRegNode.AddSubKey("Data", this.DataBits.ToString());
                // DebugFlags is always written as 0.
                comPortRegNode.AddSubKey("DebugFlags", 0);
                comPortRegNode.AddSubKey("DeviceType", EnumDescription.GetValue(this.DeviceType));
                comPortRegNode.AddSubKey("FlowControl", this.FlowControl);
                comPortRegNode.AddSubKey("HostId", ((Device)Parent).General.Name);
            
                // Address and credentials come from the matched camera only for a DIO_IP port.
                // Otherwise they are empty strings and the IP port is 80.
                if (isComPortUsedByCamera && this.DeviceType == SerialDeviceType.DIO_IP)
                {
                    comPortRegNode.AddSubKey("IpAddress", ctlrAssociatedWithThisComPort.Data.IpCamera.Address);
                    // GE cameras get IP port 9000; all others get 80.
                    if (ctlrAssociatedWithThisComPort.Data.IpCamera.Manufacturer == Manufacturers.GE)
                    {
                        comPortRegNode.AddSubKey("IpPort", 9000);
                    }
                    else
                    {
                        comPortRegNode.AddSubKey("IpPort", 80);
                    }
                    comPortRegNode.AddSubKey("UserName", ctlrAssociatedWithThisComPort.Data.IpCamera.Username);
                    comPortRegNode.AddSubKey("Passwd", ctlrAssociatedWithThisComPort.Data.IpCamera.Password);
                }
                else
                {
                    comPortRegNode.AddSubKey("IpAddress", string.Empty);
                    comPortRegNode.AddSubKey("IpPort", 80);
                    comPortRegNode.AddSubKey("UserName", string.Empty);
                    comPortRegNode.AddSubKey("Passwd", string.Empty);
                }
            
                comPortRegNode.AddSubKey("Parity", this.Parity.ToString());
                comPortRegNode.AddSubKey("PortId", this.Type.ToString());
                comPortRegNode.AddSubKey("PortType", this.ControlType.ToString());
                comPortRegNode.AddSubKey("Rate", this.BaudRate.ToString());
                comPortRegNode.AddSubKey("Stop", this.StopBits.ToString());
                // TcpPort is Index plus the COM startup port, the same amount GetComPortIndex
                // subtracts again on load.
                comPortRegNode.AddSubKey("TcpPort", this.Index + int.Parse(PortValues.ComStartupPort));
                // USB devices get one fixed location string and all other device types get
                // another. The strings are written as they are.
                if(this.DeviceType.Equals(SerialDeviceType.DIO_USB)) // Set only in case of DEV USB
                   comPortRegNode.AddSubKey("UsbLocation", "4/2/B");
                else
                   comPortRegNode.AddSubKey("UsbLocation", "Z/Y/X/A");

                // This check counts any PTZ-enabled input, with or without an IP camera, so a
                // Cameras node can appear even when no IP camera uses this port.
                bool isPtzCamExist = false;
                foreach (VideoInput videoInput in ((VwConfiguration)Parent.Parent).VideoInputs)
                {
                    if (videoInput.Data.PtzEnabled)
                    {
                        isPtzCamExist = true;
                        break;
                    }
                }

                if (isPtzCamExist)
                {
                    VWRegistryNode ptzCamManagerRegNode = inRegistryNode.AddSubNode("Cameras");
                    // Tracks PTZ indexes already written so each PTZCAMERA-<index> node is added
                    // once. Later inputs sharing an index are skipped even if their address or
                    // protocol differ.
                    List<int> ptzIndexes = new List<int>();
                    foreach (VideoInput videoInput in ((VwConfiguration)Parent.Parent).VideoInputs)
                    {
                        if (videoInput.Data.PtzEnabled)
                        {
                            PtzControl ptz = videoInput.PtzController;
                            int index = ptz.Index;
                            if (!ptzIndexes.Contains(index))
                            {
                                ptzIndexes.Add(index);
                                VWRegistryNode ptzRegNode = ptzCamManagerRegNode.AddSubNode("PTZCAMERA-" + index.ToString());
                                ptzRegNode.AddSubKey("CameraId", ptz.Address);
                                string comId = string.Empty;
                                // Searches the device's ports for the controller's
                                // SerialPortIndex. If several match, the last one sets comId; if
                                // none match, ComPortId stays empty.
                                foreach (SerialPort comPort in ((Device)Parent).SerialPorts)
                                {
                                    if (comPort.Index == ptz.SerialPortIndex)
                                        comId = ((Device)Parent).General.Name + "_" + comPort.Index.ToString();
                                }
                                ptzRegNode.AddSubKey("ComPortId", comId);
                                ptzRegNode.AddSubKey("DebugFlags", 0);
                                ptzRegNode.AddSubKey("Proto", ptz.PtzProtocol.ToString());
                                // TcpPort is the PTZ index plus the PTZ startup port, which
                                // PtzControl.DeserializeRegistry subtracts to recover Index.
                                ptzRegNode.AddSubKey("TcpPort", index + int.Parse(PortValues.PtzStartupPort));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a failed cast or a startup port string that int.Parse
                // rejects, is rethrown with this message and the original exception as
                // InnerException.
                throw new Exception("Registry serialization of Serial Port", e);
            }
        }

        /// <summary>
        /// Inverts the TcpPort written during serialization: a TcpPort of the startup port plus 2
        /// gives index 2.
        /// </summary>
        static int GetComPortIndex(VWRegistryNode comPortRegNode)
        {
            return comPortRegNode.SubKeys["TcpPort"].KeyValueInt - int.Parse(PortValues.ComStartupPort);
        }

        /// <summary>
        /// Reads one port node. Each listed subkey must be present and the numeric values must
        /// parse, or the call throws. Index is set through its property and the rest directly
        /// through fields.
        /// </summary>
        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            this.Index = GetComPortIndex(inRegistryNode);
            this.type = (SerialPortType)EnumDescription.Parse(typeof(SerialPortType), inRegistryNode.SubKeys["PortId"].KeyValueStr);
            this.deviceType = (SerialDeviceType)EnumDescription.Parse(typeof(SerialDeviceType), inRegistryNode.SubKeys["DeviceType"].KeyValueStr);
            this.controlType = (SerialControlType)EnumDescription.Parse(typeof(SerialControlType), inRegistryNode.SubKeys["PortType"].KeyValueStr);
            this.baudRate = int.Parse(inRegistryNode.SubKeys["Rate"].KeyValueStr);
            this.dataBits = int.Parse(inRegistryNode.SubKeys["Data"].KeyValueStr);
            this.parity = (SerialPort.ParityType)EnumDescription.Parse(typeof(ParityType), inRegistryNode.SubKeys["Parity"].KeyValueStr);
            this.stopBits = int.Parse(inRegistryNode.SubKeys["Stop"].KeyValueStr);
            this.flowControl = int.Parse(inRegistryNode.SubKeys["FlowControl"].KeyValueStr);
        }

        #region Operator Overloads
        /// <summary>
        /// Two nulls are equal and a single null is unequal, checked before the field comparison
        /// runs.
        /// </summary>
        public static bool operator ==(SerialPort firstArg, SerialPort secondArg)
        {
            if (ReferenceEquals(firstArg, secondArg))
            {
                return true;
            }

            // If one is null, but not both, return false.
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

        public static bool operator !=(SerialPort firstArg, SerialPort secondArg)
        {
            return !(firstArg == secondArg);
        }

        #endregion

        #region Interface Implementation
        /// <summary>
        /// Compares all nine settings but not Parent, so matching ports under different devices
        /// compare equal.
        /// </summary>
        public bool Equals(SerialPort other)
        {
            if (this.BaudRate == other.BaudRate &&
                this.ControlType == other.ControlType &&
                this.DataBits == other.DataBits &&
                this.DeviceType == other.DeviceType &&
                this.FlowControl == other.FlowControl &&
                this.Index == other.Index &&
                this.Parity == other.Parity &&
                this.StopBits == other.StopBits &&
                this.Type == other.Type)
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

            if (!(obj is SerialPort))
            {
                return false;
            }

            return Equals(obj as SerialPort);
        }

        /// <summary>
        /// Combines the same nine values as Equals, in the same order, so equal ports always hash
        /// alike. The unchecked block lets overflow wrap.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 11;
                hash = hash*17 + BaudRate.GetHashCode();
                hash = hash*17 + ControlType.GetHashCode();
                hash = hash*17 + DataBits.GetHashCode();
                hash = hash*17 + DeviceType.GetHashCode();
                hash = hash*17 + FlowControl.GetHashCode();
                hash = hash*17 + Index.GetHashCode();
                hash = hash*17 + Parity.GetHashCode();
                hash = hash*17 + StopBits.GetHashCode();
                hash = hash*17 + Type.GetHashCode();

                return hash;
            }
        }

        /// <summary>
        /// Orders by Index only, so two ports with the same Index but different settings compare as
        /// 0 even though Equals reports them unequal.
        /// </summary>
        public int CompareTo(SerialPort other)
        {
            // This uses the overloaded != operator, whose reference checks handle null without
            // calling Equals.
            if (other != null)
            {
                return this.Index.CompareTo(other.Index);
            }
            else
            {
                // A null argument throws rather than sorting first or last.
                throw new ArgumentNullException("other");
            }
        }

        #endregion
        #endregion
    }
}
