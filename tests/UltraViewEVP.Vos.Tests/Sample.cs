/*
 * Loads sample.xml from the Data folder beside the test binaries into a VwConfiguration with
 * XmlSerializer, and moves configurations to and from a registry tree rooted at
 * HKEY_LOCAL_MACHINE\SOFTWARE\CaldaRo. Read or Load has to run before Export, because Read calls
 * RebuildHierarchy, which SerializeRegistry needs. Key reads one value by a path relative to
 * CaldaRo.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Vos;

namespace UltraViewEVP.Vos.Tests
{
    /// <summary>
    /// The example's sample configuration, loaded and exported as the library's users do it.
    /// </summary>
    internal static class Sample
    {
        /// <summary>
        /// Built once and shared by Read and Write.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(VwConfiguration));

        public static string DataFolder
        {
            // Resolved against the test output directory, so the sample files have to be copied
            // there at build time.
            get { return Path.Combine(AppContext.BaseDirectory, "Data"); }
        }

        public static string Xml
        {
            // The file is read again on each access, so every Load returns a new, independent
            // configuration.
            get { return File.ReadAllText(Path.Combine(DataFolder, "sample.xml")); }
        }

        public static VwConfiguration Load()
        {
            return Read(Xml);
        }

        /// <summary>
        /// Reads the XML, points its file list at the data folder and rebuilds the hierarchy.
        /// </summary>
        public static VwConfiguration Read(string xml)
        {
            VwConfiguration configuration;
            using (StringReader reader = new StringReader(xml))
            {
                configuration = (VwConfiguration)Serializer.Deserialize(reader);
            }
            foreach (ExternalFile file in configuration.FileList)
            {
                // Every file path written in the XML is replaced, so files are looked up in the
                // data folder on export.
                file.DirectoryPath = DataFolder;
            }
            // Runs after the paths are set; SerializeRegistry depends on the parents it links.
            configuration.RebuildHierarchy();
            return configuration;
        }

        public static string Write(VwConfiguration configuration)
        {
            using (StringWriter writer = new StringWriter())
            {
                Serializer.Serialize(writer, configuration);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Exports to a new tree and returns its CaldaRo node.
        /// </summary>
        public static VWRegistryNode Export(VwConfiguration configuration)
        {
            // Building the full three-level path lets lookups that climb through SuperNode, or
            // search by full path with FindSubNode, work on the returned CaldaRo node.
            VWRegistryNode caldaRo = new VWRegistryNode("HKEY_LOCAL_MACHINE").AddSubNode("SOFTWARE").AddSubNode("CaldaRo");
            configuration.SerializeRegistry(caldaRo);
            return caldaRo;
        }

        public static VwConfiguration Import(VWRegistryNode caldaRo)
        {
            VwConfiguration configuration = new VwConfiguration();
            // DeserializeRegistry replaces the device and inputs and rebuilds the hierarchy
            // itself, so no extra call is needed.
            configuration.DeserializeRegistry(caldaRo);
            return configuration;
        }

        public static string Key(VWRegistryNode caldaRo, string path, string key)
        {
            // The path is relative to CaldaRo; if no node matches, FindSubNode returns null and
            // this line throws instead of returning a value.
            return caldaRo.FindSubNode(@"HKEY_LOCAL_MACHINE\SOFTWARE\CaldaRo\" + path).SubKeys[key].KeyValueStr;
        }
    }
}
