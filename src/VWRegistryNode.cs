using System.Collections.Generic;

namespace UltraViewEVP.Configuration.Registry
{
    /// <summary>
    /// One key of the in-memory registry tree. Sub nodes and keys keep the order they were added
    /// in.
    /// </summary>
    public class VWRegistryNode
    {
        private readonly string name;
        private readonly VWRegistryNode superNode;
        private readonly Dictionary<string, VWRegistryNode> subNodes = new Dictionary<string, VWRegistryNode>();
        private readonly Dictionary<string, VWRegistryKey> subKeys = new Dictionary<string, VWRegistryKey>();

        /// <summary>
        /// Makes the top of a tree, e.g. "HKEY_LOCAL_MACHINE".
        /// </summary>
        public VWRegistryNode(string name) : this(name, null)
        {
        }

        private VWRegistryNode(string name, VWRegistryNode superNode)
        {
            this.name = name;
            this.superNode = superNode;
        }

        public string Name
        {
            get { return name; }
        }

        public VWRegistryNode SuperNode
        {
            get { return superNode; }
        }

        public Dictionary<string, VWRegistryNode> SubNodes
        {
            get { return subNodes; }
        }

        public Dictionary<string, VWRegistryKey> SubKeys
        {
            get { return subKeys; }
        }

        /// <summary>
        /// Returns the sub node of that name, adding it first when it is missing.
        /// </summary>
        public VWRegistryNode AddSubNode(string name)
        {
            VWRegistryNode node;
            if (!subNodes.TryGetValue(name, out node))
            {
                node = new VWRegistryNode(name, this);
                subNodes.Add(name, node);
            }
            return node;
        }

        public VWRegistryKey AddSubKey(string name, int value)
        {
            return AddKey(name, value);
        }

        public VWRegistryKey AddSubKey(string name, string value)
        {
            return AddKey(name, value);
        }

        /// <summary>
        /// Resolves a full backslash path, starting with the name of the top of the tree, e.g.
        /// "HKEY_LOCAL_MACHINE\SOFTWARE\CaldaRo". Gives null when a node on the way is missing.
        /// </summary>
        public VWRegistryNode FindSubNode(string path)
        {
            VWRegistryNode node = this;
            while (node.superNode != null)
            {
                node = node.superNode;
            }

            string[] names = path.Split(new char[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (names.Length == 0 || names[0] != node.name)
            {
                return null;
            }
            for (int i = 1; i < names.Length && node != null; i++)
            {
                node.subNodes.TryGetValue(names[i], out node);
            }
            return node;
        }

        private VWRegistryKey AddKey(string name, object value)
        {
            VWRegistryKey key;
            if (subKeys.TryGetValue(name, out key))
            {
                key.SetValue(value);
            }
            else
            {
                key = new VWRegistryKey(value);
                subKeys.Add(name, key);
            }
            return key;
        }
    }
}
