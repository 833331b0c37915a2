/*
 * Checks figures derived from the sample configuration: recording time lengths of streams, GOP
 * sizes and low-latency decisions of inputs, and frame rates that pass through skip tables into an
 * exported registry tree and back through an import. Each test calls Sample.Load for a fresh
 * configuration, so changes such as setting the codec to MJPEG or turning low latency off stay
 * inside the test that makes them.
 */
using System;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Vos;
using Xunit;

namespace UltraViewEVP.Vos.Tests
{
    public class FiguresTests
    {
        [Fact]
        public void StreamAndCameraFigures()
        {
            VwConfiguration configuration = Sample.Load();
            // Inputs are picked by list position, so the order of the VideoInput elements in
            // sample.xml decides which input each index is.
            VideoInput lobby = configuration.VideoInputs[0];
            VideoInput entrance = configuration.VideoInputs[1];
            VideoInput parking = configuration.VideoInputs[2];

            // SVC at FULL counts its 2000 three times: 10 * (20000 * 8192 - 1.04 * 6000 * 70) / 3760384.
            Assert.True(lobby.IsVosBased());
            Assert.Equal(435, lobby.PrimaryStream.GetTimeLength(20000));
            // AXIS MPEG4 counts its 3000 once: 10 * (10000 * 8192 - 1.04 * 3000 * 70) / 1888384.
            Assert.False(entrance.IsVosBased());
            Assert.Equal(433, entrance.PrimaryStream.GetTimeLength(10000));
            // The same stream that just gave 433 now has to throw, and the message is matched
            // exactly, so changing that text breaks this assertion.
            entrance.PrimaryStream.Codec = Codecs.MJPEG;
            Assert.Equal("MJPEG not supported", Assert.Throws<Exception>(() => entrance.PrimaryStream.GetTimeLength(10000)).Message);

            // At 12.5 fps parking's GOP is 10 when the first argument is true and 30 when it is
            // false, and only 10 counts as low latency; entrance splits the same way at 8 and 12.
            Assert.Equal(10, parking.GetGopSize(true, 12.5f));
            Assert.Equal(30, parking.GetGopSize(false, 12.5f));
            Assert.True(parking.IsLowLatency(10));
            Assert.False(parking.IsLowLatency(30));
            Assert.Equal(8, entrance.GetGopSize(true, 12.5f));
            Assert.Equal(12, entrance.GetGopSize(false, 12.5f));
            Assert.True(entrance.IsLowLatency(8));
            Assert.False(entrance.IsLowLatency(12));
            // The device's own encoder on an UltraView dome is low latency at 8.
            Assert.True(lobby.IsLowLatency(lobby.GetGopSize(true, 12.5f)));
        }

        [Fact]
        public void FrameRateGoesThroughTheSkipTables()
        {
            VwConfiguration configuration = Sample.Load();
            StreamSource primary = configuration.VideoInputs[0].PrimaryStream;
            primary.LowLatencyEnabled = false;
            // 25 / 1.5 rounds to a skip of 16, the 16-frame group drops 15 frames in 16.
            primary.FrameRate = 1.5f;
            Assert.Equal(15, primary.GetSkipValue(1.5f, 25));

            // The skip of 16 has to reach two places in the export: the Access Manager streaming
            // node of Lobby and Sources entry 0.
            VWRegistryNode caldaRo = Sample.Export(configuration);
            Assert.Equal("16", Sample.Key(caldaRo, @"Surveillance Services\Access Manager\Video\Lobby\StreamingNodes\0", "FpsDenominator"));
            Assert.Equal("16", Sample.Key(caldaRo, @"Surveillance Services\Sources\0", "FpsDenominator"));

            // Import reads the denominator back and turns it into 1.5 again, while the slave
            // stream and input 1's alternate come back as 3 and 6.5.
            VwConfiguration imported = Sample.Import(caldaRo);
            Assert.Equal(1.5f, imported.VideoInputs[0].PrimaryStream.FrameRate);
            Assert.Equal(3f, imported.VideoInputs[0].PrimaryStream.SlaveStreams[0].FrameRate);
            Assert.Equal(6.5f, imported.VideoInputs[1].AlternateStream.FrameRate);

            // Continuous storages 20 %, 5 % and 10 % of the disk; the two event storages do not count.
            Assert.Equal(35.0, imported.Device.DiskSpace.GetContinousPercentage());
        }
    }
}
