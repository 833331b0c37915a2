/*
 * Checks the building blocks the configuration relies on: PortMapper arithmetic between TCP ports,
 * input indexes, port ids and names; EnumDescription parsing and lookup; the in-memory registry
 * tree; and the CameraSettings tables between frame rates and skip values. None of these tests
 * loads the sample, so each one exercises a single helper on literal values.
 */
using System;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Tools;
using UltraViewEVP.Vos;
using Xunit;

namespace UltraViewEVP.Vos.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void PortMapperWorksOutInputsPortsAndNames()
        {
            // Two ports 500 apart, 5154 and 5654, give the same input index 3.
            Assert.Equal(3, PortMapper.CalculateVideoInputIndex(5154));
            Assert.Equal(3, PortMapper.CalculateVideoInputIndex(5654));
            Assert.Equal(5254, PortMapper.GetTcpPort(5001, 3, 1, true));
            // A name derived from port 5254 carries both the alternate and the slave postfix with
            // "-2", while port 5004 gives back the bare input name.
            Assert.Equal("Cam" + PostfixValues.AlternatePostfix + PostfixValues.SlavePostfix + "-2", PortMapper.GetVideoInputName("Cam", 5254));
            Assert.Equal("Cam", PortMapper.GetVideoInputName("Cam", 5004));
            Assert.Equal(153, PortMapper.CalculateVideoPortId(3, 0, true));
        }

        [Fact]
        public void PortMapperRejectsPortsOutOfRange()
        {
            // Out-of-range input gives -1 from the index, port and port-id helpers, but
            // IsPortPrimary throws, with the port in its message, and IsPortIdLocal throws for
            // 100.
            Assert.Equal(-1, PortMapper.CalculateVideoInputIndex(4000));
            Assert.Equal(-1, PortMapper.GetTcpPort(5001, -1, false));
            Assert.Equal(-1, PortMapper.CalculateVideoPortId(51, false));
            Exception error = Assert.Throws<Exception>(() => PortMapper.IsPortPrimary(4000));
            Assert.Equal("Tcp port out of bounds:4000", error.Message);
            Assert.Throws<Exception>(() => PortMapper.IsPortIdLocal(100));
            Assert.True(PortMapper.IsPortIdLocal(1001));
            Assert.False(PortMapper.IsPortIdLocal(1002));
        }

        [Fact]
        public void EnumDescriptionReadsStringValuesThenNames()
        {
            // A string value such as "H.264" matches first and an enum name such as "DIO_USB"
            // matches next; an empty string maps to UNKNOWN or UNDEFINED instead of throwing.
            Assert.Equal(Codecs.H264, EnumDescription.Parse(typeof(Codecs), "H.264"));
            Assert.Equal(Codecs.UNKNOWN, EnumDescription.Parse(typeof(Codecs), ""));
            Assert.Equal(VideoProcessingType.Ad, EnumDescription.Parse(typeof(VideoProcessingType), "AD"));
            Assert.Equal(DigitalLineType.DIO_USB, EnumDescription.Parse(typeof(DigitalLineType), "DIO_USB"));
            Assert.Equal(SerialPort.SerialDeviceType.UNDEFINED, EnumDescription.Parse(typeof(SerialPort.SerialDeviceType), ""));
            // A third argument of true makes the match ignore case; with false, "h.264" throws
            // ArgumentException, and so does a value that matches nothing.
            Assert.Equal(Codecs.H264, EnumDescription.Parse(typeof(Codecs), "h.264", true));
            Assert.Throws<ArgumentException>(() => EnumDescription.Parse(typeof(Codecs), "h.264", false));
            Assert.Throws<ArgumentException>(() => EnumDescription.Parse(typeof(Codecs), "VP8"));

            // GetValue can be called as an extension or as a static method, and MPEG4's value
            // differs from its enum name.
            Assert.Equal("MPEG4-ASP", Codecs.MPEG4.GetValue());
            Assert.Equal("MJPEG", EnumDescription.GetValue(Codecs.MJPEG));
        }

        [Fact]
        public void RegistryTreeAddsOnceAndFindsFullPaths()
        {
            VWRegistryNode top = new VWRegistryNode("HKEY_LOCAL_MACHINE");
            // AddSubNode returns the child, so calls chain, and adding an existing name returns
            // that same node instead of a second one.
            VWRegistryNode caldaRo = top.AddSubNode("SOFTWARE").AddSubNode("CaldaRo");
            VWRegistryNode ports = caldaRo.AddSubNode("Ports");
            Assert.Same(ports, caldaRo.AddSubNode("Ports"));
            Assert.Same(caldaRo, ports.SuperNode);

            // AddSubKey takes a string or an int and overwrites a key of the same name;
            // GetKeyStrValue returns an empty string for a missing key instead of throwing.
            ports.AddSubKey("Rate", "9600");
            Assert.Equal(9600, ports.SubKeys["Rate"].KeyValueInt);
            ports.AddSubKey("Rate", 19200);
            Assert.Single(ports.SubKeys);
            Assert.Equal("19200", ports.SubKeys["Rate"].KeyValueStr);
            Assert.Equal("19200", VWRegistryKey.GetKeyStrValue(ports, "Rate"));
            Assert.Equal(string.Empty, VWRegistryKey.GetKeyStrValue(ports, "Data"));

            // FindSubNode takes a full path from the root, can be called on any node of the tree
            // and also finds ancestors; a relative path or a missing node gives null.
            Assert.Same(ports, ports.FindSubNode(@"HKEY_LOCAL_MACHINE\SOFTWARE\CaldaRo\Ports"));
            Assert.Same(caldaRo, ports.FindSubNode(@"HKEY_LOCAL_MACHINE\SOFTWARE\CaldaRo"));
            Assert.Null(ports.FindSubNode(@"HKEY_LOCAL_MACHINE\SOFTWARE\CaldaRo\Cameras"));
            Assert.Null(ports.FindSubNode(@"SOFTWARE\CaldaRo"));
        }

        [Fact]
        public void CameraSettingsMapRatesToSkipsAndBack()
        {
            // The starting skip is Math.Round(15.0) - 1 = 14; for SVC16 with "30x2" the table
            // raises it to 15, and 15 at 30 fps maps back to 2.
            int skip = (int)Math.Round(30 / 2.0) - 1;
            CameraSettings.GetSkipValue("SVC16", "30x2", ref skip);
            Assert.Equal(15, skip);
            Assert.Equal(2, CameraSettings.RetrieveFrameRate("SVC16", skip, 30));

            // For SVC8 with "30x2" a skip of 2 stays 2, PSIA with skip 2 at 25 gives 8.5, and SVC8
            // with skip 15 at 30 gives 0.
            skip = 2;
            CameraSettings.GetSkipValue("SVC8", "30x2", ref skip);
            Assert.Equal(2, skip);
            Assert.Equal(8.5, CameraSettings.RetrieveFrameRate("PSIA", 2, 25));
            Assert.Equal(0, CameraSettings.RetrieveFrameRate("SVC8", 15, 30));
        }
    }
}
