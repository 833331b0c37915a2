using System;
using System.IO;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Vos;
using Xunit;

namespace UltraViewEVP.Vos.Tests
{
    public class RegistryExportTests
    {
        [Fact]
        public void ExportWritesEveryPartOfTheConfiguration()
        {
            VwConfiguration configuration = Sample.Load();
            StreamSource parking = configuration.VideoInputs[2].PrimaryStream;
            parking.SlaveStreams.Add(new SlaveStream { Parent = parking, FrameRate = 6.5f });
            // An analog stream may hold no processor list at all.
            configuration.VideoInputs[0].AlternateStream.VideoProcessors = null;
            // The alternate stream of input 1 takes the primary's settings; it stays the alternate.
            VideoInput entrance = configuration.VideoInputs[1];
            entrance.AlternateStream.Resolution = entrance.PrimaryStream.Resolution;
            entrance.AlternateStream.Bandwidth = entrance.PrimaryStream.Bandwidth;
            entrance.AlternateStream.FrameRate = entrance.PrimaryStream.FrameRate;
            entrance.RebuildHierarchy();
            // The configuration file is read from a folder of this test's own and closed again.
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.Copy(Path.Combine(Sample.DataFolder, "LobbyCounter.xml"), Path.Combine(folder, "LobbyCounter.xml"));
            configuration.FileList[0].DirectoryPath = folder;
            VWRegistryNode caldaRo = Sample.Export(configuration);
            using (new FileStream(Path.Combine(folder, "LobbyCounter.xml"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
            Directory.Delete(folder, true);

            // Retention of 7 days in minutes.
            Assert.Equal("10080", Sample.Key(caldaRo, "File Eraser Service", "VideoMax"));
            Assert.Equal("ULTRAVIEW FIXED DOME STANDARD", Sample.Key(caldaRo, "Surveillance Services", "Model"));
            Assert.Equal("nms.local", Sample.Key(caldaRo, "Surveillance Services", "SnmpTrapDestinations"));
            Assert.Equal("1500", Sample.Key(caldaRo, @"Surveillance Services\Network Interfaces\eth0", "Mtu"));
            Assert.NotNull(caldaRo.FindSubNode(@"HKEY_LOCAL_MACHINE\SOFTWARE\CaldaRo\Surveillance Services\Access Manager"));

            // Slave 0 of input 0: port 5001 + 100, named after the input with the 1-based slave index.
            string slave = @"Surveillance Services\Access Manager\Video\Lobby" + PostfixValues.SlavePostfix + "-1";
            Assert.Equal("Lobby" + PostfixValues.SlavePostfix + "-1", Sample.Key(caldaRo, slave, "SessionName"));
            Assert.Equal("5101", Sample.Key(caldaRo, slave, "TcpPort"));
            Assert.Equal("0", Sample.Key(caldaRo, slave, "Master"));
            Assert.Equal("5101", Sample.Key(caldaRo, @"Surveillance Services\Sources\100", "Port"));

            // The CIF alternate of an analog input streams two of the three scales.
            VWRegistryNode alternateScales = caldaRo.FindSubNode(@"HKEY_LOCAL_MACHINE\SOFTWARE\CaldaRo\Surveillance Services\Access Manager\Video\Lobby" + PostfixValues.AlternatePostfix + @"\StreamingNodes");
            Assert.Equal(2, alternateScales.SubNodes.Count);
            Assert.Equal("144", alternateScales.SubNodes["1"].SubKeys["Height"].KeyValueStr);

            // The slave's storage, second on the disk, is filed under the slave's source id 100.
            string storage = @"Surveillance Services\Storage Manager\Sources\100\Storage\2";
            Assert.Equal("DVR1_DISK", Sample.Key(caldaRo, storage, "StorageSpaceId"));
            Assert.Equal("Lobby" + PostfixValues.SlavePostfix + "-1", Sample.Key(caldaRo, storage, "SessionName"));
            Assert.Equal("5000", Sample.Key(caldaRo, storage, "Size"));
            // The alternate stream's event storage: source id 0 + 50.
            string action = @"Surveillance Services\Storage Manager\Events\DoorOpen\50\3";
            Assert.Equal("PREPOST", Sample.Key(caldaRo, action, "ActionType"));
            Assert.Equal("3", Sample.Key(caldaRo, action, "StorageId"));
            Assert.Equal("30", Sample.Key(caldaRo, action, "PrepostPost"));

            // The remote input takes the first remote id, above the local ones.
            Assert.Equal("remote-dvr.local", Sample.Key(caldaRo, @"Surveillance Services\Sources\501", "Address"));
            Assert.Equal("NETWORK", Sample.Key(caldaRo, @"Surveillance Services\Sources\501", "Type"));
            // Its slave adds that id to its own port id 2 + 100.
            Assert.Equal("Parking" + PostfixValues.SlavePostfix + "-1", Sample.Key(caldaRo, @"Surveillance Services\Sources\603", "Name"));
            Assert.Equal("5", Sample.Key(caldaRo, @"Surveillance Services\Storage Manager\Events\Panic\501\5", "StorageId"));

            Assert.Equal("DVR1_0", Sample.Key(caldaRo, @"Surveillance Services\Com Port Manager\Cameras\PTZCAMERA-0", "ComPortId"));
            Assert.Equal("8001", Sample.Key(caldaRo, @"Surveillance Services\Com Port Manager\Cameras\PTZCAMERA-0", "TcpPort"));
            Assert.Equal("20080530", Sample.Key(caldaRo, @"Surveillance Services\Required Files\MobCamProtos\pelco_d", "Revision"));

            // Processor, plug-in and configuration file (md5sum of LobbyCounter.xml).
            Assert.Equal("LobbyCounter.xml", Sample.Key(caldaRo, @"Surveillance Services\Video Processing Manager\LobbyCounter", "Config"));
            Assert.Equal("3", Sample.Key(caldaRo, @"Surveillance Services\Required Files\PluginsWindows\PeopleCounter.dll", "Revision"));
            Assert.Equal("17c460323f50fc8c75c72c751f127258", Sample.Key(caldaRo, @"Surveillance Services\Required Files\PluginsConfig\LobbyCounter.xml", "MD5Hash"));
            // Activity detection of input 1 listens on the processing port 7001 + 1.
            Assert.Equal("AD", Sample.Key(caldaRo, @"Surveillance Services\Video Processing Manager\DVR1" + PostfixValues.ActivityDetectionPostfix + "_2", "PluginType"));
            Assert.Equal("7002", Sample.Key(caldaRo, @"Surveillance Services\Video Processing Manager\DVR1" + PostfixValues.ActivityDetectionPostfix + "_2", "TcpPort"));
        }

        [Fact]
        public void DeviceOutsideAConfigurationFailsWrapped()
        {
            Device device = Sample.Load().Device;
            device.Parent = new VideoInput();

            VWRegistryNode caldaRo = new VWRegistryNode("HKEY_LOCAL_MACHINE").AddSubNode("SOFTWARE").AddSubNode("CaldaRo");
            Exception error = Assert.Throws<Exception>(() => device.SerializeRegistry(caldaRo));
            Assert.Equal("Registry serialization of Device failed", error.Message);
            Assert.IsType<InvalidCastException>(error.InnerException);
        }
    }
}
