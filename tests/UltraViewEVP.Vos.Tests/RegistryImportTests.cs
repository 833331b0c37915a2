/*
 * Round-trips a configuration through the registry export and import and checks that nothing is
 * lost, including the links between streams and storages. Sample supplies the XML text, and does
 * the reading, writing, export and import. The second test rebuilds an older registry layout by
 * editing the exported nodes before import.
 */
using System.Collections.Generic;
using System.Linq;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Vos;
using Xunit;

namespace UltraViewEVP.Vos.Tests
{
    public class RegistryImportTests
    {
        /// <summary>
        /// Activity detection is written as a processor and not read back as the input's flag, so
        /// the round trip leaves it off.
        /// </summary>
        private static VwConfiguration LoadWithoutActivityDetection()
        {
            // String.Replace changes every occurrence, so all inputs start with detection off; if
            // the sample's spelling differs, nothing is replaced.
            return Sample.Read(Sample.Xml.Replace("<EnableActivityDetection>true", "<EnableActivityDetection>false"));
        }

        [Fact]
        public void ImportOfAnExportEqualsTheOriginal()
        {
            VwConfiguration original = LoadWithoutActivityDetection();
            // Tools and logs live in the registry only.
            original.Device.ConfigurationTools = new List<ConfigurationTool> { new ConfigurationTool { Name = ConfigurationToolName.VideoAnalytics }, new ConfigurationTool { Name = ConfigurationToolName.CCS } };
            original.Device.Logs = new List<Log> { new Log { Type = LogType.SYSLOG, Level = LogMessageLevel.ERROR | LogMessageLevel.WARNING } };
            // The exported tree is both inspected and imported, so the tool and log entries are
            // checked in their registry form before the import reads them back.
            VWRegistryNode caldaRo = Sample.Export(original);
            Assert.Equal("3", Sample.Key(caldaRo, @"Surveillance Services\Configuration Access\VideoAnalytics", "Id"));
            // The combined flags are stored as one text value, and the assertion below checks that
            // import splits them back into the same set.
            Assert.Equal("10", Sample.Key(caldaRo, @"Log\SYSLOG", "Level"));

            VwConfiguration imported = Sample.Import(caldaRo);

            // The import yields a separate object graph, so this passes only if == compares
            // content rather than references.
            Assert.True(imported == original);
            Assert.Equal(LogMessageLevel.ERROR | LogMessageLevel.WARNING, imported.Device.Logs.Single(log => log.Type == LogType.SYSLOG).Level);

            VideoInput lobby = imported.VideoInputs[0];
            Assert.Equal("5.0", imported.ConfigurationToolVersion);
            Assert.Equal("UVD-IPSVC-P", imported.Device.General.Model);
            Assert.True(lobby.Data.PtzEnabled);
            Assert.True(lobby.AlternateStream.IsAlternate);
            Assert.Equal("PeopleCounter.dll", lobby.PrimaryStream.VideoProcessors[0].ProcessingPlugIn.FileName);
            // Assert.Same requires that import reconnects the storage to the slave stream object
            // it already built, instead of a look-alike copy.
            Assert.Same(lobby.PrimaryStream.SlaveStreams[0], lobby.Recording.ReferencedStorages.Single(s => s.StreamIdentifier == "PrimaryDecimated_0").SlaveStream);
            Assert.Equal(Manufacturers.GE, imported.VideoInputs[2].Data.IpCamera.Manufacturer);
            // The registry groups storages under their sources, so their count is summed across
            // sources to match the device's flat list.
            Assert.Equal(original.Device.DiskSpace.Storages.Count, imported.Device.DiskSpace.Sources.Values.Sum(s => s.Storages.Count));

            string xml = Sample.Write(imported);
            // A second trip through XML must still equal a fresh load, which proves the imported
            // graph can also be written.
            Assert.True(Sample.Read(xml) == LoadWithoutActivityDetection());
        }

        [Fact]
        public void OldRegistryMatchesRecordingsByTheOldPortSteps()
        {
            VWRegistryNode caldaRo = Sample.Export(LoadWithoutActivityDetection());
            VWRegistryNode services = caldaRo.SubNodes["Surveillance Services"];
            // With no version key the registry is treated as the old layout, and the version comes
            // back as an empty string, not null.
            services.SubKeys.Remove("ConfigurationToolVersion");
            // The slave's storage moves to source 125, the old layout's next step from input 0.
            VWRegistryNode sources = services.SubNodes["Storage Manager"].SubNodes["Sources"];
            sources.SubNodes["125"] = sources.SubNodes["100"];
            sources.SubNodes.Remove("100");
            // Input 1 keeps no storage.
            sources.SubNodes.Remove("1");

            VwConfiguration imported = Sample.Import(caldaRo);

            Assert.Equal(string.Empty, imported.ConfigurationToolVersion);
            string[] lobby = imported.VideoInputs[0].Recording.ReferencedStorages.Select(s => s.StreamIdentifier).ToArray();
            Assert.Equal(new[] { "Primary", "PrimaryDecimated_0" }, lobby);
            // Removing source "1" leaves input 1 with no storage, so import gives it no Recording
            // at all.
            Assert.Null(imported.VideoInputs[1].Recording);
            Assert.Equal(StorageType.EVENT, imported.VideoInputs[2].Recording.ReferencedStorages.Single().StorageType);
            // In this layout the primary stream's video processors come back empty.
            Assert.Empty(imported.VideoInputs[0].PrimaryStream.VideoProcessors);

            // Without a storage no Recording element is written, and none is read back.
            VwConfiguration reloaded = Sample.Read(Sample.Write(imported));
            // The input with no recording is still written and read back, so the count stays
            // three.
            Assert.Equal(3, reloaded.VideoInputs.Count);
            Assert.Null(reloaded.VideoInputs[1].Recording);
        }
    }
}
