/*
 * Describes one PTZ camera controller (index, camera address, serial port index and protocol),
 * rebuilt from a camera registry node and compared by value. Deserialization recovers Index and
 * SerialPortIndex by subtracting fixed startup ports from stored TCP ports, the inverse of how
 * SerialPort.SerializeRegistry writes them. It also follows the camera's ComPortId up three parent
 * nodes and into the com port manager to find that port's node. Serialization writes no per-camera
 * data; instead it emits one entry per supported protocol, filled from the MobCamProtos resources.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Tools;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid show the controller's fields as an expandable
    /// sub-object.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PtzControl : IVwEntity, IEquatable<PtzControl>
    {
        /// <summary>
        /// Member names are used verbatim as registry subnode names in SerializeRegistry and as
        /// resource key prefixes, so renaming a member changes those keys.
        /// </summary>
        public enum PtzProtocolType
        {
            bipanasonic,
            ernitec,
            Kalatel,
            panasonic,
            pelco_ascii,
            pelco_d,
            Philips_Autodome,
            plettac,
            Vicon,
            Visca
        }

        private IVwEntity parent;
        private int index;
        private int address;
        private int serialPortIndex;
        private PtzProtocolType ptzProtocol;

        [XmlElement("Index")]
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        [XmlElement("Address")]
        public int Address
        {
            get { return address; }
            set { address = value; }
        }

        [XmlElement("SerialPortIndex")]
        public int SerialPortIndex
        {
            get { return serialPortIndex; }
            set { serialPortIndex = value; }
        }

        [XmlElement("PtzProtocol")]
        public PtzProtocolType PtzProtocol
        {
            get { return ptzProtocol; }
            set { ptzProtocol = value; }
        }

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

        public void RebuildHierarchy()
        {
        }

        /// <summary>
        /// This instance's fields are not used. Every PtzProtocolType name gets a subnode under
        /// Surveillance Services, Required Files, MobCamProtos, and the given node must already
        /// hold a Surveillance Services subnode.
        /// </summary>
        public void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            //Add the subnode for service configuration settings
            VWRegistryNode ptzNode = inRegistryNode.SubNodes["Surveillance Services"].AddSubNode("Required Files").AddSubNode("MobCamProtos");
            VWRegistryNode subNode;
            foreach (string protocol in Enum.GetNames(typeof(PtzProtocolType)))
            {
                subNode = ptzNode.AddSubNode(protocol);
                // Resource keys are the protocol name plus a suffix, for example Vicon_Revision,
                // Vicon_Size and Vicon_MD5. int.Parse throws if a Revision or Size resource is
                // missing or not numeric.
                subNode.AddSubKey("Revision", int.Parse(MobCamProtos.ResourceManager.GetString(protocol + "_" + "Revision")));
                subNode.AddSubKey("Size", int.Parse(MobCamProtos.ResourceManager.GetString(protocol + "_" + "Size")));
                subNode.AddSubKey("MD5Hash", MobCamProtos.ResourceManager.GetString(protocol + "_" + "MD5"));
            }
        }

        /// <summary>
        /// Expects a camera node with ComPortId, TcpPort, CameraId and Proto subkeys, sitting three
        /// levels below the node that holds Com Port Manager. A missing key or node makes the
        /// lookups throw.
        /// </summary>
        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            VWRegistryNode servicesNode = inRegistryNode.SuperNode.SuperNode.SuperNode;
            // ComPortId names the port node. SerialPort writes that name as the device name, an
            // underscore and the port index.
            VWRegistryNode comPortNode = servicesNode.SubNodes["Com Port Manager"].SubNodes["Ports"].SubNodes[inRegistryNode.SubKeys["ComPortId"].KeyValueStr];
            // With a PTZ startup port of P, a TcpPort of P + 3 gives Index 3. This undoes the
            // index + P that SerialPort writes for PTZCAMERA entries.
            this.Index = inRegistryNode.SubKeys["TcpPort"].KeyValueInt - int.Parse(PortValues.PtzStartupPort);
            this.Address = inRegistryNode.SubKeys["CameraId"].KeyValueInt;
            this.SerialPortIndex = GetComPortIndex(comPortNode);
            // Proto holds the enum member name, as written by PtzProtocol.ToString() during
            // serialization.
            this.PtzProtocol = (PtzProtocolType)EnumDescription.Parse(typeof(PtzProtocolType), inRegistryNode.SubKeys["Proto"].KeyValueStr);
        }

        /// <summary>
        /// Uses the same subtraction as SerialPort's helper, so the result is the Index of the
        /// SerialPort that owns the node.
        /// </summary>
        int GetComPortIndex(VWRegistryNode comPortRegNode)
        {
            return comPortRegNode.SubKeys["TcpPort"].KeyValueInt - int.Parse(PortValues.ComStartupPort);
        }

        #region Operator Overloads
        /// <summary>
        /// Two nulls are equal and a single null is unequal, checked before the field comparison
        /// runs.
        /// </summary>
        public static bool operator ==(PtzControl firstArg, PtzControl secondArg)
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

        public static bool operator !=(PtzControl firstArg, PtzControl secondArg)
        {
            return !(firstArg == secondArg);
        }

        #endregion

        #region Interface Implementation
        /// <summary>
        /// All four settings must match; Parent is not compared.
        /// </summary>
        public bool Equals(PtzControl other)
        {
            if (this.Address == other.Address &&
                this.Index == other.Index &&
                this.PtzProtocol == other.PtzProtocol &&
                this.SerialPortIndex == other.SerialPortIndex)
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

            if (!(obj is PtzControl))
            {
                return false;
            }

            return Equals(obj as PtzControl);
        }

        /// <summary>
        /// Hashes the same four values that Equals compares, so equal controllers hash alike. The
        /// unchecked block lets overflow wrap.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 11;
                hash = hash * 17 + Address.GetHashCode();
                hash = hash * 17 + Index.GetHashCode();
                hash = hash * 17 + PtzProtocol.GetHashCode();
                hash = hash * 17 + SerialPortIndex.GetHashCode();

                return hash;
            }
        }
        #endregion
    }
}
