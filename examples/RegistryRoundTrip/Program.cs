/*
 * Reads the configuration file named by the single argument and writes it into an in-memory
 * registry tree under HKEY_LOCAL_MACHINE\SOFTWARE\CaldaRo. It prints that tree, then reads the
 * tree into a new configuration and writes that configuration to standard output as XML. One
 * XmlSerializer does both the reading and the final writing. The registry write comes only after
 * the working directory change and RebuildHierarchy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Vos;

namespace RegistryRoundTrip
{
    /// <summary>
    /// Loads a configuration XML, exports it to a registry tree, prints the tree, imports the tree
    /// into a new configuration and prints that configuration's XML.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Anything but exactly one argument ends the program with exit code 1.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: RegistryRoundTrip <configuration.xml>");
                return 1;
            }

            // The full path gives GetDirectoryName a folder even for a bare file name such as
            // "a.xml", whose own folder part would be empty.
            string path = Path.GetFullPath(args[0]);
            XmlSerializer serializer = new XmlSerializer(typeof(VwConfiguration));
            VwConfiguration configuration;
            using (StreamReader reader = new StreamReader(path))
            {
                configuration = (VwConfiguration)serializer.Deserialize(reader);
            }
            // The directories of the file list are relative to the XML's folder.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(path));
            configuration.RebuildHierarchy();

            // Each AddSubNode returns the node it adds, so caldaRo is the deepest node, and the
            // root stays reachable through SuperNode for FullPath.
            VWRegistryNode caldaRo = new VWRegistryNode("HKEY_LOCAL_MACHINE").AddSubNode("SOFTWARE").AddSubNode("CaldaRo");
            configuration.SerializeRegistry(caldaRo);
            Print(caldaRo);

            VwConfiguration imported = new VwConfiguration();
            imported.DeserializeRegistry(caldaRo);
            Console.WriteLine();
            serializer.Serialize(Console.Out, imported);
            Console.WriteLine();
            return 0;
        }

        /// <summary>
        /// Prints depth first: a node's bracketed path and its keys, then each subnode in turn.
        /// </summary>
        private static void Print(VWRegistryNode node)
        {
            Console.WriteLine("[" + FullPath(node) + "]");
            foreach (KeyValuePair<string, VWRegistryKey> key in node.SubKeys)
            {
                Console.WriteLine("  " + key.Key + " = " + key.Value.KeyValueStr);
            }
            foreach (VWRegistryNode subNode in node.SubNodes.Values)
            {
                Print(subNode);
            }
        }

        private static string FullPath(VWRegistryNode node)
        {
            return node.SuperNode == null ? node.Name : FullPath(node.SuperNode) + "\\" + node.Name;
        }
    }
}
