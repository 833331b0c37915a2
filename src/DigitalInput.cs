/*
 * Maps one digital input line to and from a registry node and defines value equality and ordering
 * for it. SerializeRegistry writes the line's settings under a sub-node named after the line,
 * filling fixed values from registry defaults. DeserializeRegistry reads Index, Name, LineType and
 * EventName back. Both methods cast Parent to Device, so the input must be attached to its device
 * first. For DIO_USB lines the device's output count enters the line number, so the device's
 * outputs should be loaded before its inputs are read back. Equality uses EventName, Index,
 * LineType and Name, while ordering uses Index alone.
 */
using System;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Tools;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// Xml deserializable class for describing a phisical digital_input entity
    ///  
    /// EventName relates to StorageSchedule event type storage types which consequently relate to PreStored stream files.
    ///
    /// EventName represents a Digital I/O event.
    /// 
    ///     By spec, it is a logical event that relates to a storage type for deciding the time to store a PreStored stream file. 
    ///     
    /// </summary>
    
    public class DigitalInput : DigitalLine, IEquatable<DigitalInput>, IComparable<DigitalInput>
    {
        public override void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            try
            {
                VWRegistryNode digitalInputRegistryNode = inRegistryNode.AddSubNode(Name);
                // DebugFlags comes from the DIO_UDP defaults section, while the poll interval,
                // port and USB location below come from DIO_IN.
                digitalInputRegistryNode.AddSubKey("DebugFlags", Int32.Parse(VWRegistry.GetDefault(VWRegistry.Section.DIO_UDP, "DebugFlags")));
                digitalInputRegistryNode.AddSubKey("DeviceType", LineType.ToString());
                digitalInputRegistryNode.AddSubKey("GoingLowEvent", EventName);
                digitalInputRegistryNode.AddSubKey("HostId", ((Device)this.Parent).General.Name);
                if (LineType == DigitalLineType.DIO_USB)
                {
                    digitalInputRegistryNode.AddSubKey("Line", ((Device)this.Parent).DigitalOutputs.Count + Index + 1);
                    digitalInputRegistryNode.AddSubKey("LineNumber", 0);
                }
                else
                {
                    digitalInputRegistryNode.AddSubKey("Line", 0);
                    digitalInputRegistryNode.AddSubKey("LineNumber", Index + 1);
                }
                digitalInputRegistryNode.AddSubKey("PollInterval", Int32.Parse(VWRegistry.GetDefault(VWRegistry.Section.DIO_IN, "PollInterval")));
                // Each input gets its own port, the default base port offset by Index, so Index 3
                // over a base of P uses P + 3.
                digitalInputRegistryNode.AddSubKey("TcpPort", Index + Int32.Parse(VWRegistry.GetDefault(VWRegistry.Section.DIO_IN, "TcpPort")));
                digitalInputRegistryNode.AddSubKey("UsbLocation", VWRegistry.GetDefault(VWRegistry.Section.DIO_IN, "UsbLocation"));
                
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the original as the inner exception, including a
                // default value that Int32.Parse cannot read.
                throw new Exception("Registry serialization of Digital Input", ex);
            }
        }

        public override void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            // The raw DeviceType text decides which key holds the number, before LineType itself
            // is parsed below.
            if (inRegistryNode.SubKeys["DeviceType"].KeyValueStr.CompareTo("DIO_USB") == 0)
            {
                if (((Device)this.Parent).DigitalOutputs != null)
                {
                    this.Index = inRegistryNode.SubKeys["Line"].KeyValueInt - 1 - ((Device)this.Parent).DigitalOutputs.Count;
                }
                else
                {
                    // With no output list the 1-based Line is read as if no outputs preceded it.
                    this.Index = inRegistryNode.SubKeys["Line"].KeyValueInt - 1;
                }
            }
            else
            {
                this.Index = inRegistryNode.SubKeys["LineNumber"].KeyValueInt - 1;
            }
            this.Name = inRegistryNode.Name;
            this.LineType = (DigitalLineType)EnumDescription.Parse(typeof(DigitalLineType), inRegistryNode.SubKeys["DeviceType"].KeyValueStr);
            this.EventName = inRegistryNode.SubKeys["GoingLowEvent"].KeyValueStr;
        }

        /// <summary>
        /// The reference check first makes two nulls equal; a single null is unequal, so Equals is
        /// reached only with two instances.
        /// </summary>
        public static bool operator ==(DigitalInput firstArg, DigitalInput secondArg)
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

        public static bool operator !=(DigitalInput firstArg, DigitalInput secondArg)
        {
            return !(firstArg == secondArg);
        }


        public bool Equals(DigitalInput other)
        {
            if(EventName == other.EventName &&
                Index == other.Index && 
                LineType == other.LineType &&
                Name == other.Name)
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
            if (!(obj is DigitalInput))
            {
                return false;
            }

            return Equals(obj as DigitalInput);
        }

        /// <summary>
        /// Combines the same four fields that Equals compares, so equal inputs always produce equal
        /// hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 11;
            hash = (hash * 17) + EventName.GetHashCode();
            hash = (hash * 17) + Index.GetHashCode();
            hash = (hash * 17) + LineType.GetHashCode();
            hash = (hash * 17) + Name.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Sorts by Index only, so inputs with different names but the same Index compare as 0; a
        /// null other ranks before this instance.
        /// </summary>
        public int CompareTo(DigitalInput other)
        {
            if (other != null)
                return Index.CompareTo(other.Index);
            
            return 1;
        }
    }
}
