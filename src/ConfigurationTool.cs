/*
 * Holds one ConfigurationToolName and moves it between the registry and the object. Writing adds a
 * node named by the enum's text and stores the enum's number under "Id"; reading takes only that
 * number. Equality, hash and ordering all use Name alone, and Parent takes no part.
 */
using System;
using UltraViewEVP.Configuration.Registry;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// A tool allowed to configure the device, stored under "Configuration Access\&lt;name&gt;"
    /// with the number of its ConfigurationToolName as "Id".
    /// </summary>
    public class ConfigurationTool : IVwEntity, IEquatable<ConfigurationTool>, IComparable<ConfigurationTool>
    {
        private IVwEntity parent;
        private ConfigurationToolName name;

        public ConfigurationToolName Name
        {
            get { return name; }
            set { name = value; }
        }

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
            // The node name comes from ToString, but reading ignores it and relies on the Id key
            // alone.
            inRegistryNode.AddSubNode(name.ToString()).AddSubKey("Id", (int)name);
        }

        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            // Expects the tool's own node, the one SerializeRegistry adds, not the node above it.
            name = (ConfigurationToolName)inRegistryNode.SubKeys["Id"].KeyValueInt;
        }

        public static bool operator ==(ConfigurationTool firstArg, ConfigurationTool secondArg)
        {
            // The same reference, both null included, is equal; exactly one null is not.
            if (ReferenceEquals(firstArg, secondArg)) { return true; }

            if (ReferenceEquals(firstArg, null)) { return false; }
            if (ReferenceEquals(secondArg, null)) { return false; }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(ConfigurationTool firstArg, ConfigurationTool secondArg)
        {
            return !(firstArg == secondArg);
        }

        public bool Equals(ConfigurationTool other)
        {
            return Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ConfigurationTool)) { return false; }

            return Equals(obj as ConfigurationTool);
        }

        public override int GetHashCode()
        {
            // Equal names give equal hashes, as Equals requires.
            return 11 * 17 + Name.GetHashCode();
        }

        public int CompareTo(ConfigurationTool other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Orders by the enum's numeric values.
            return Name.CompareTo(other.Name);
        }
    }
}
