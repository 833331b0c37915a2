/*
 * Declares the contract for entities that sit in a parent hierarchy and can be written to and read
 * from a registry node.
 */
using System.Xml.Serialization;
using UltraViewEVP.Configuration.Registry;

namespace UltraViewEVP.Vos
{
    public interface IVwEntity
    {
        /// <summary>
        /// Parent is excluded from XML serialization, so it is not restored from XML.
        /// </summary>
        [XmlIgnore]
        IVwEntity Parent
        {
            get;
            set;
        }

        void RebuildHierarchy();
 
        void SerializeRegistry(VWRegistryNode inRegistryNode);
        void DeserializeRegistry(VWRegistryNode inRegistryNode);
    }
}
