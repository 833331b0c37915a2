/*
 * Keeps one log output's type and level, and writes them to or reads them back from the registry
 * tree.
 */
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Tools;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// One log output of the device. It is stored under "Log\&lt;type&gt;" with its level flags
    /// as a number, e.g. ERROR | WARNING is 10.
    /// </summary>
    public class Log : IVwEntity
    {
        private IVwEntity parent;
        private LogType type = LogType.FILE;
        private LogMessageLevel level = LogMessageLevel.OFF;

        public LogType Type
        {
            get { return type; }
            set { type = value; }
        }

        public LogMessageLevel Level
        {
            get { return level; }
            set { level = value; }
        }

        public IVwEntity Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// A log has no child entities to link, so there is nothing to rebuild.
        /// </summary>
        public void RebuildHierarchy()
        {
        }

        public void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            // Adds a sub node under the node given, named by the enum member name rather than its
            // StringValue text.
            inRegistryNode.AddSubNode(type.ToString()).AddSubKey("Level", (int)level);
        }

        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            // Here the node given is the type node itself, one level below the node that
            // SerializeRegistry takes.
            type = (LogType)EnumDescription.Parse(typeof(LogType), inRegistryNode.Name);
            // A missing Level key throws KeyNotFoundException, and a text value is parsed as a
            // number.
            level = (LogMessageLevel)inRegistryNode.SubKeys["Level"].KeyValueInt;
        }
    }
}
