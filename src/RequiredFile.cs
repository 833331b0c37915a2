using System.IO;
using System.Xml.Serialization;
using UltraViewEVP.Configuration.Registry;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// A file the device needs, listed under "Required Files\&lt;type&gt;\&lt;file name&gt;" with its
    /// revision.
    /// </summary>
    public class RequiredFile : IVwEntity
    {
        private string fileName = string.Empty;
        private int revision;
        private IVwEntity parent;

        [XmlElement("FileName")]
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        [XmlElement("Revision")]
        public int Revision
        {
            get { return revision; }
            set { revision = value; }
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

        /// <summary>
        /// Lists the file under the type node given.
        /// </summary>
        public virtual void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            inRegistryNode.AddSubNode(Path.GetFileName(FileName)).AddSubKey("Revision", Revision);
        }

        /// <summary>
        /// Reads the file's own node, as SerializeRegistry lists it.
        /// </summary>
        public virtual void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            FileName = inRegistryNode.Name;
            Revision = inRegistryNode.SubKeys["Revision"].KeyValueInt;
        }
    }
}
