/*
 * Base of the device's digital lines. It carries the name, index, line type and event name that
 * XML holds, and leaves the registry form to each subclass through two abstract methods.
 */
using System.Xml.Serialization;
using UltraViewEVP.Configuration.Registry;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// A digital line of the device; the input and output kinds write their own registry layout.
    /// </summary>
    public abstract class DigitalLine : IVwEntity
    {
        private string name = string.Empty;
        private int index;
        private DigitalLineType lineType;
        private string eventName = string.Empty;
        private IVwEntity parent;

        [XmlElement("Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlElement("Index")]
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        [XmlElement("LineType")]
        public DigitalLineType LineType
        {
            get { return lineType; }
            set { lineType = value; }
        }

        [XmlElement("EventName")]
        public string EventName
        {
            get { return eventName; }
            set { eventName = value; }
        }

        /// <summary>
        /// Kept out of the XML, so a line read from a file has no parent until something assigns
        /// one.
        /// </summary>
        [XmlIgnore]
        public IVwEntity Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// A line holds no child entities, so there are no links to set.
        /// </summary>
        public void RebuildHierarchy()
        {
        }

        public abstract void SerializeRegistry(VWRegistryNode inRegistryNode);

        public abstract void DeserializeRegistry(VWRegistryNode inRegistryNode);
    }
}
