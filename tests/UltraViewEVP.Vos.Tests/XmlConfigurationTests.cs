/*
 * Loads the sample XML configuration and checks that every child object points back to its parent
 * and that storages point to the streams they record. It then checks that saving and reading again
 * gives identical text, equal objects and equal hash codes. The second test applies one change at
 * a time to a fresh load and requires that the result no longer compares equal.
 */
using System;
using System.Linq;
using UltraViewEVP.Vos;
using Xunit;

namespace UltraViewEVP.Vos.Tests
{
    public class XmlConfigurationTests
    {
        [Fact]
        public void LoadedConfigurationIsLinkedAndSavesBackTheSame()
        {
            VwConfiguration original = Sample.Load();
            Device device = original.Device;
            VideoInput lobby = original.VideoInputs[0];
            StreamSource primary = lobby.PrimaryStream;

            // Each Parent check pins one link made during loading; a missing link would break code
            // that walks up from a child.
            Assert.Same(original, device.Parent);
            Assert.Same(device, device.DiskSpace.Parent);
            Assert.Same(device, device.SerialPorts[1].Parent);
            Assert.Same(device, device.DigitalInputs[0].Parent);
            Assert.Same(original, lobby.Parent);
            Assert.Same(lobby, primary.Parent);
            Assert.Same(primary, primary.SlaveStreams[0].Parent);
            Assert.Same(primary, primary.VideoProcessors[0].Parent);
            Assert.Same(primary.VideoProcessors[0], primary.VideoProcessors[0].ProcessingPlugIn.Parent);
            Assert.Same(lobby, lobby.PtzController.Parent);
            Assert.Same(lobby, lobby.Recording.Parent);
            Assert.False(primary.IsAlternate);
            Assert.True(lobby.AlternateStream.IsAlternate);

            // All five storages sit under the disk space, while each recording holds only its own
            // references to them.
            Assert.Equal(5, device.DiskSpace.Storages.Count);
            Assert.All(device.DiskSpace.Storages, storage => Assert.Same(device.DiskSpace, storage.Parent));
            Storage decimated = lobby.Recording.ReferencedStorages.Single(s => s.StreamIdentifier == "PrimaryDecimated_0");
            Assert.Same(primary, decimated.RecordedStream);
            Assert.Same(primary.SlaveStreams[0], decimated.SlaveStream);
            Storage onEvent = lobby.Recording.ReferencedStorages.Single(s => s.StorageType == StorageType.EVENT);
            Assert.Same(lobby.AlternateStream, onEvent.RecordedStream);
            // An event storage records the alternate stream directly, so it has no slave stream.
            Assert.Null(onEvent.SlaveStream);
            Assert.Equal(2500, onEvent.Size);

            string saved = Sample.Write(original);
            // 20 % of the 100000 disk over the SVC stream's 3 x 2000 layers:
            // 10 * (20000 * 8192 - 1.04 * 6000 * 70) / (624 * 6000 + 16384) = 434.5.
            Assert.Contains("<Percentage>20</Percentage>\n          <TimeLength>435</TimeLength>", saved.Replace("\r", ""));
            // Fractional percentages keep their decimal part when written, so 2.5 is not rounded.
            Assert.Contains("<Percentage>2.5</Percentage>", saved);
            Assert.Contains("<RecordOnEvent>DoorOpen</RecordOnEvent>", saved);

            VwConfiguration reloaded = Sample.Read(saved);
            // Write, read and write again must give the same text, so the writer is deterministic
            // over a reloaded graph.
            Assert.Equal(saved, Sample.Write(reloaded));
            Assert.True(reloaded == original);
            // Both == and Equals are asserted because either one can be used elsewhere and the two
            // must agree.
            Assert.Equal(original, reloaded);
            // Equal parts hash alike, lists, schedules and cameras without a model included.
            Assert.Equal(original.GetHashCode(), reloaded.GetHashCode());
            Assert.Equal(lobby.Recording.GetHashCode(), reloaded.VideoInputs[0].Recording.GetHashCode());
            Assert.Equal(decimated.Schedule.GetHashCode(), reloaded.VideoInputs[0].Recording.ReferencedStorages.Single(s => s.StreamIdentifier == "PrimaryDecimated_0").Schedule.GetHashCode());
            VwConfiguration withoutModel = Sample.Read(saved.Replace("<Model>P1344</Model>", ""));
            // Only the hash is compared here; with the Model element removed, hashing must still
            // work and stay stable across a save.
            Assert.Equal(withoutModel.GetHashCode(), Sample.Read(Sample.Write(withoutModel)).GetHashCode());
            // Under DHCP the address takes no part.
            original.Device.Network.DhcpEnabled = reloaded.Device.Network.DhcpEnabled = true;
            reloaded.Device.Network.Address = "dhcp-given.local";
            // The two addresses differ, so this passes only because DHCP being on excludes the
            // address from both equality and hash.
            Assert.Equal(original.Device.Network, reloaded.Device.Network);
            Assert.Equal(original.Device.Network.GetHashCode(), reloaded.Device.Network.GetHashCode());

            // A recording without storages is written as an empty element and read back as one.
            reloaded.VideoInputs[1].Recording = new Recording();
            VwConfiguration emptyRecording = Sample.Read(Sample.Write(reloaded));
            Assert.Equal(3, emptyRecording.VideoInputs.Count);
            Assert.Empty(emptyRecording.VideoInputs[1].Recording.ReferencedStorages);
            // Giving input 1 an empty recording must not disturb input 2's recording when written
            // and read again.
            Assert.True(emptyRecording.VideoInputs[2].Recording == original.VideoInputs[2].Recording);
        }

        [Fact]
        public void ChangingAComparedFieldMakesConfigurationsDiffer()
        {
            // Each change touches exactly one compared field, from top-level values down to
            // schedules and whole list entries, so each one proves that field counts in equality.
            Action<VwConfiguration>[] changes =
            {
                c => c.ConfigurationToolVersion = "4.2",
                c => c.Device.General.TimeZone = "UTC",
                c => c.Device.General.AutoDelete.RetentionTime = 30,
                c => c.Device.Network.DnsServers.Add("ns3.local"),
                c => c.Device.Network.Snmp.TrapCommunity = "traps",
                c => c.Device.DiskSpace.Size = 200000,
                c => c.Device.SerialPorts[1].BaudRate = 38400,
                c => c.Device.DigitalInputs[0].EventName = "Intrusion",
                c => c.Device.DigitalOutputs[0].Index = 3,
                c => c.VideoInputs[1].Data.IpCamera.Password = "changed",
                c => c.VideoInputs[0].PtzController.Address = 2,
                c => c.VideoInputs[0].PrimaryStream.Bandwidth = 2100,
                c => c.VideoInputs[0].PrimaryStream.Resolution.Width = 352,
                c => c.VideoInputs[0].PrimaryStream.SlaveStreams[0].FrameRate = 1,
                c => c.VideoInputs[0].PrimaryStream.VideoProcessors[0].ProcessingPlugIn.Revision = 4,
                c => c.VideoInputs[0].PrimaryStream.VideoProcessors[0].ProcessingConfiguration.Revision = 3,
                c => c.VideoInputs[0].Recording.ReferencedStorages.First(s => s.StreamIdentifier == "Primary").Schedule.DaySchedule[Week.MONDAY] = "09:00-18:00",
                c => c.VideoInputs[0].Recording.ReferencedStorages.First(s => s.StorageType == StorageType.EVENT).PostDuration = 45,
                c => c.VideoInputs[2].Recording = null,
                c => c.VideoInputs.RemoveAt(2)
            };
            // Both configurations are loaded fresh on each pass, so changes never pile up and each
            // failure points to one field.
            foreach (Action<VwConfiguration> change in changes)
            {
                VwConfiguration original = Sample.Load();
                VwConfiguration changed = Sample.Load();
                change(changed);
                // Both != and Equals are checked, because an overloaded operator could disagree
                // with the method.
                Assert.True(original != changed);
                Assert.False(changed.Equals(original));
            }
        }
    }
}
