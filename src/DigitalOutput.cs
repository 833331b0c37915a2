/*
 * Maps one digital output line to and from a registry node and defines value equality and ordering
 * for it. SerializeRegistry writes the line's settings, mostly defaults from the DIO_USB section.
 * It also adds an Events sub-node holding one event named EventName. DeserializeRegistry restores
 * Index, Name and LineType, and takes EventName from that Events sub-node. Serializing casts
 * Parent to Device, so the output must be attached to its device first. Equality uses EventName,
 * Index, LineType and Name, and ordering uses Index alone.
 */
using UltraViewEVP.Tools;
using System;
using System.Collections.Generic;
using UltraViewEVP.Configuration.Registry;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// Xml deserializable class for describing a physical digital_output entity
    ///  
    /// EventName relates to StorageSchedule event type storage types which consequently relate to PreStored stream files.
    /// 
    /// EventName represents a Digital I/O event.
    /// 
    /// By spec, it is a logical event that relates to a storage type for deciding the time to store a PreStored stream file. 
    /// </summary>
    public class DigitalOutput : DigitalLine, IEquatable<DigitalOutput>, IComparable<DigitalOutput>
    {

        public override void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            try
            {
                VWRegistryNode digitalOutputRegistryNode = inRegistryNode.AddSubNode(Name);
                digitalOutputRegistryNode.AddSubKey("DebugFlags", Int32.Parse(VWRegistry.GetDefault(VWRegistry.Section.DIO_UDP, "DebugFlags")));
                digitalOutputRegistryNode.AddSubKey("DeviceType", LineType.ToString());
                digitalOutputRegistryNode.AddSubKey("HostId", ((Device)this.Parent).General.Name);
                digitalOutputRegistryNode.AddSubKey("InitialState", VWRegistry.GetDefault(VWRegistry.Section.DIO_USB, "InitialState"));
                digitalOutputRegistryNode.AddSubKey("Line", Index + 1);
                digitalOutputRegistryNode.AddSubKey("LineNumber", Index + 1);
                // Port is the DIO_USB default base plus Index, giving one port per output.
                digitalOutputRegistryNode.AddSubKey("TcpPort", Index + Int32.Parse(VWRegistry.GetDefault(VWRegistry.Section.DIO_USB, "TcpPort")));
                digitalOutputRegistryNode.AddSubKey("UsbLocation", VWRegistry.GetDefault(VWRegistry.Section.DIO_USB, "UsbLocation"));
                // The Events sub-node always holds exactly one event entry, keyed by EventName.
                VWRegistryNode eventsRegistryNode = digitalOutputRegistryNode.AddSubNode("Events");
                VWRegistryNode eventRegistryNode = eventsRegistryNode.AddSubNode(EventName);
                eventRegistryNode.AddSubKey("ActionTime", Int32.Parse(VWRegistry.GetDefault(VWRegistry.Section.DIO_USB, "ActionTime")));
                eventRegistryNode.AddSubKey("ActionType", VWRegistry.GetDefault(VWRegistry.Section.DIO_USB, "ActionType"));
                // The event Id repeats the 1-based line number, stored as text.
                eventRegistryNode.AddSubKey("Id", (Index + 1).ToString());
                
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the original as the inner exception, including an
                // unparsable default.
                throw new Exception("Registry serialization of Digital Output", ex);
            }
        }

        public override void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            // Only Line is read back; LineNumber is written on serialization but not consulted
            // here.
            this.Index = inRegistryNode.SubKeys["Line"].KeyValueInt-1;
            this.Name = inRegistryNode.Name;
            this.LineType = (DigitalLineType)EnumDescription.Parse(typeof(DigitalLineType), inRegistryNode.SubKeys["DeviceType"].KeyValueStr);

            // Without an Events sub-node, EventName keeps whatever value it already had.
            if (inRegistryNode.SubNodes.ContainsKey("Events"))
            {
                foreach (KeyValuePair<string, VWRegistryNode> eventEntry in inRegistryNode.SubNodes["Events"].SubNodes)
                {
                    EventName = eventEntry.Key;
                    // Only the first event in enumeration order is kept, matching the single event
                    // that serialization writes.
                    break;
                }
            }
        }

        /// <summary>
        /// The reference check makes two nulls equal, and a single null is unequal before Equals is
        /// called.
        /// </summary>
        public static bool operator ==(DigitalOutput firstArg, DigitalOutput secondArg)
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

        public static bool operator !=(DigitalOutput firstArg, DigitalOutput secondArg)
        {
            return !(firstArg == secondArg);
        }


        public bool Equals(DigitalOutput other)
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
            if (!(obj is DigitalOutput))
            {
                return false;
            }

            return Equals(obj as DigitalOutput);
        }

        /// <summary>
        /// Combines the four fields that Equals compares, so equal outputs hash alike.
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
        /// Orders by Index only; a null other ranks before this instance.
        /// </summary>
        public int CompareTo(DigitalOutput other)
        {
            if (other != null)
                return Index.CompareTo(other.Index);

            return 1;
        }
    }
}
