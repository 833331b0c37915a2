/*
 * Holds the SNMP read-write community, trap community and trap destinations of the device network.
 * They are written to and read back from keys of the registry node given, with no node of their
 * own. Equality compares the three strings, and the hash mixes them in the same order. Parent
 * takes part in neither.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using UltraViewEVP.Configuration.Registry;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// SNMP settings of the device network. They are stored as flat keys of the node given, beside
    /// the other network keys.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SnmpSettings : IVwEntity, IEquatable<SnmpSettings>
    {
        private IVwEntity parent;
        /// <summary>
        /// All three start empty, so a new instance writes empty values and can be hashed at once.
        /// </summary>
        private string rwCommunity = string.Empty;
        private string trapCommunity = string.Empty;
        private string trapDestinations = string.Empty;

        [XmlElement("RwCommunity")]
        public string RwCommunity
        {
            get { return rwCommunity; }
            set { rwCommunity = value; }
        }

        [XmlElement("TrapCommunity")]
        public string TrapCommunity
        {
            get { return trapCommunity; }
            set { trapCommunity = value; }
        }

        /// <summary>
        /// Trap receivers separated by spaces.
        /// </summary>
        [XmlElement("TrapDestinations")]
        public string TrapDestinations
        {
            get { return trapDestinations; }
            set { trapDestinations = value; }
        }

        [XmlIgnore]
        public IVwEntity Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public void RebuildHierarchy()
        {
        }

        public void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            // Each key name carries the Snmp prefix and must match the name read in
            // DeserializeRegistry, or the value is lost on a round trip.
            inRegistryNode.AddSubKey("SnmpRwCommunity", RwCommunity);
            inRegistryNode.AddSubKey("SnmpTrapCommunity", TrapCommunity);
            inRegistryNode.AddSubKey("SnmpTrapDestinations", TrapDestinations);
        }

        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            // Reads by name from the same node SerializeRegistry was given, not from a node below
            // it.
            rwCommunity = VWRegistryKey.GetKeyStrValue(inRegistryNode, "SnmpRwCommunity");
            trapCommunity = VWRegistryKey.GetKeyStrValue(inRegistryNode, "SnmpTrapCommunity");
            trapDestinations = VWRegistryKey.GetKeyStrValue(inRegistryNode, "SnmpTrapDestinations");
        }

        public static bool operator ==(SnmpSettings firstArg, SnmpSettings secondArg)
        {
            if (ReferenceEquals(firstArg, secondArg)) { return true; }

            if (ReferenceEquals(firstArg, null)) { return false; }
            if (ReferenceEquals(secondArg, null)) { return false; }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(SnmpSettings firstArg, SnmpSettings secondArg)
        {
            return !(firstArg == secondArg);
        }

        public bool Equals(SnmpSettings other)
        {
            // String == is ordinal and case-sensitive, so communities that differ only in case are
            // unequal.
            if (RwCommunity == other.RwCommunity &&
                TrapCommunity == other.TrapCommunity &&
                TrapDestinations == other.TrapDestinations)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            // Null and other types are unequal.
            if (!(obj is SnmpSettings)) { return false; }

            return Equals(obj as SnmpSettings);
        }

        public override int GetHashCode()
        {
            // Starts at 11, then multiplies by 17 and adds each field's hash in turn, e.g. 11 * 17
            // = 187 before RwCommunity's hash is added.
            int rValue = 11;
            rValue = rValue * 17 + RwCommunity.GetHashCode();
            rValue = rValue * 17 + TrapCommunity.GetHashCode();
            rValue = rValue * 17 + TrapDestinations.GetHashCode();
            return rValue;
        }
    }
}
