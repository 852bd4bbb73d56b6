/*
 * Drives the library's dongle and streaming classes over the serial port to the Dongle object and
 * checks what they report. Each test sets Dongle or readhead state, then either calls the library
 * and checks its outputs, or loads stream commands, starts streaming and waits for values. Every
 * value streamed by StreamDongle or StreamInterface goes to one dictionary keyed by value type
 * that keeps only the latest. Error status arrivals are also counted, so a test can wait for a
 * later round.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Meltazo.Encoders.Swift;
using Meltazo.Encoders.UsbDongle;
using Xunit;

namespace Meltazo.Encoders.Tests
{
    /// <summary>
    /// Dongle commands and streaming (DongleInterface, StreamManager, StreamDongle, StreamInterface).
    /// </summary>
    public class DongleTests : DongleTest
    {
        private StreamManager streamManager;
        /// <summary>
        /// Values arrive while the test thread polls them, hence a concurrent dictionary and
        /// Interlocked for the count.
        /// </summary>
        private ConcurrentDictionary<StreamData, int> streamed = new ConcurrentDictionary<StreamData, int>();
        /// <summary>
        /// Lets StreamPhases wait for an error status newer than a snapshot, not just one already
        /// stored.
        /// </summary>
        private int errorStatusCount;

        public DongleTests()
        {
            streamManager = new StreamManager(ref Serial, ref Lin);
            // Both sources share one handler, so dongle and readhead values land in the same
            // dictionary.
            streamManager.StreamDongle.UpdataUIStreaming += Streamed;
            streamManager.StreamInterface.UpdataUIStreaming += Streamed;
        }

        // A failed test leaves the stream running: stop it before the port closes.
        public override void Dispose()
        {
            streamManager.StopStreamingData();
            base.Dispose();
        }

        private void Streamed(object sender, StreamDataValue streamData)
        {
            // A later value for a type overwrites the earlier one, so the dictionary's size counts
            // the distinct types seen.
            streamed[streamData.StreamValueType] = streamData.Value;
            if (streamData.StreamValueType == StreamData.ErrorStatus)
            {
                Interlocked.Increment(ref errorStatusCount);
            }
        }

        [Fact]
        public void DongleVersionVariantSupplyAndLed()
        {
            DongleInterface dongle = new DongleInterface(ref Serial);
            byte version = 0;
            double supplyVoltage = 0;
            Meltazo.Encoders.ProtocolManager.DongleHardwareVariant hardware;
            Meltazo.Encoders.ProtocolManager.DongleSoftwareVariant software;
            Dongle.PicVersion = 0x42;
            // Dongle packs the variant byte as hardware | software << 4, here 3 | 1 << 4 = 0x13.
            Dongle.HardwareVariant = 3;
            Dongle.SoftwareVariant = 1;
            // 930 counts of a 1023 count full scale at 6.6 V is exactly 6.0 V, which the exact
            // comparison below relies on.
            Dongle.SupplyAdc = 930;

            Assert.True(dongle.GetPicSoftwareVersion(out version));
            Assert.True(dongle.GetDongleVariant(out hardware, out software));
            Assert.True(dongle.GetPowerSupplyVoltage(out supplyVoltage));
            Assert.Equal(0x42, version);
            Assert.Equal(Meltazo.Encoders.ProtocolManager.DongleHardwareVariant.AcidDualRes, hardware);
            Assert.Equal(Meltazo.Encoders.ProtocolManager.DongleSoftwareVariant.Cubs, software);
            Assert.Equal(6.0, supplyVoltage);

            Assert.True(dongle.SetDongleLedColor(DongleLedColor.Blue));
            // Setting the LED gets no answer frame, so the test polls Dongle's field until the
            // frame has been handled.
            WaitFor(() => Dongle.LedColour == (byte)DongleLedColor.Blue);
            Assert.True(dongle.UnSetDongleLedColor());
            WaitFor(() => Dongle.LedColour == 0);
        }

        [Fact]
        public void StreamsDongleAndReadheadValues()
        {
            Dongle.RefMarkFlag = 1;
            Dongle.LimitFlags = 2;
            // Register 0x22 comes back as the error status; register 0x23 with bit 7 set reports
            // backwards movement.
            Dongle.Readhead.Fpga[0x22] = 0x08;
            Dongle.Readhead.Fpga[0x23] = 0x80;
            Dongle.Readhead.VxAdc = 0x1A5;

            Assert.True(streamManager.ClearStreamingCommands());
            Assert.True(streamManager.StreamDongle.LoadReadRefMarkFlagforStreaming());
            Assert.True(streamManager.StreamDongle.LoadReadLimitFlagsforStreaming());
            Assert.True(streamManager.StreamDongle.LoadReadSupplyVoltageforStreaming());
            Assert.True(streamManager.StreamInterface.LoadRefmarkInfoforStreaming());
            Assert.True(streamManager.StreamInterface.LoadRefMarkPhasingForStreaming());
            Assert.True(streamManager.StreamInterface.LoadCordicRadiusForStreaming());
            Assert.True(streamManager.StreamInterface.LoadErrorRegisterForStreaming());
            Assert.True(streamManager.StreamInterface.LoadReadVXADCforStreaming());
            Assert.True(streamManager.StartStreamingData());
            // Waits for eight distinct value types, the eight asserted below.
            WaitFor(() => streamed.Count == 8);
            Assert.True(streamManager.StopStreamingData());

            Assert.Equal(1, streamed[StreamData.RefMarkFlag]);
            Assert.Equal(2, streamed[StreamData.LimitFlags]);
            // 775 is Dongle's default supply reading, left unchanged in this test.
            Assert.Equal(775, streamed[StreamData.PowerSupply]);
            // The radius is register 0x25 (0x9A) times 16 plus the low nibble of register 0x26
            // (0x35), so 2469.
            Assert.Equal(0x9A * 16 + 5, streamed[StreamData.CordicRadius]);
            Assert.Equal(0x08, streamed[StreamData.ErrorStatus]);
            Assert.Equal(0x1A5, streamed[StreamData.VXADCvalue]);
            // Bit 7 of the refmark info: moving backwards, so the phases are reported as they are.
            Assert.Equal((byte)EncoderDirection.Backwards, streamManager.StreamInterface.HeadDirection);
            // The default phasing register 0x3B gives start 3 from the high nibble and end 11 from
            // the low one.
            Assert.Equal(3, streamed[StreamData.StartRefMarkPhase]);
            Assert.Equal(11, streamed[StreamData.EndRefMarkPhase]);

            // Clearing sends a stream reset, which empties Dongle's list of loaded commands.
            Assert.True(streamManager.ClearStreamingCommands());
            Assert.Empty(Dongle.StreamCommands);
        }

        [Fact]
        public void RefmarkSpreadAndPosition()
        {
            double position = 0;
            streamManager.StreamInterface.LoadRefmarkInfoforStreaming();
            streamManager.StreamInterface.LoadRefMarkPhasingForStreaming();
            streamManager.StreamInterface.LoadErrorRegisterForStreaming();
            // Before any refmark has streamed, the spread is 0.
            Assert.Equal(0, streamManager.StreamInterface.CalculateRefMarkSpread(out position));
            streamManager.StreamInterface.ClearRefMarkSpread();
            streamManager.StartStreamingData();

            // Forwards: centres 101, 123 then 112 degrees.
            StreamPhases(0xAF);
            // With a single centre the spread is still 0 and the position is expected at 0.5.
            Assert.Equal(0, streamManager.StreamInterface.CalculateRefMarkSpread(out position));
            Assert.Equal(0.5, position);
            StreamPhases(0xB0);
            streamManager.StreamInterface.CalculateRefMarkSpread(out position);
            StreamPhases(0xA0);
            // Centres 101 and 123 bound a 22 degree spread; the latest, 112, lies 11 of those 22
            // degrees in, giving 0.5.
            Assert.Equal(22, streamManager.StreamInterface.CalculateRefMarkSpread(out position));
            Assert.Equal(0.5, position);

            // A new measurement across 0/360 degrees: centres 22, 348 then 0.
            streamManager.StreamInterface.ClearRefMarkSpread();
            StreamPhases(0x8A);
            streamManager.StreamInterface.CalculateRefMarkSpread(out position);
            StreamPhases(0x4B);
            streamManager.StreamInterface.CalculateRefMarkSpread(out position);
            StreamPhases(0x6A);
            double spread = streamManager.StreamInterface.CalculateRefMarkSpread(out position);
            Assert.True(streamManager.StopStreamingData());

            // The short way from 348 through 0 to 22 is 12 + 22 = 34 degrees, rather than the 326
            // between them the long way.
            Assert.Equal(34, spread);
            // 22/34 has no exact double, so it is compared to six decimal places.
            Assert.Equal(22.0 / 34, position, 6);
        }

        [Fact]
        public void StreamingWithNothingLoadedReportsAComsError()
        {
            ManualResetEventSlim comsError = new ManualResetEventSlim();
            streamManager.ComsErrorOccurred += (sender, e) => comsError.Set();

            // Started again after a coms error, it reports the next one too.
            for (int run = 0; run < 2; run++)
            {
                // Reset on each run, so the second run needs an error raised after its own start.
                comsError.Reset();
                Assert.True(streamManager.StartStreamingData());
                // With nothing loaded Dongle streams no answers, and the manager is expected to
                // raise a coms error within ten seconds.
                Assert.True(comsError.Wait(10000));
                Assert.True(streamManager.StopStreamingData());
            }
        }

        // Sets the refmark phases (start in the high nibble) and waits until they are decoded, forwards,
        // and the refmark that they give is in: the error register streams after the phasing.
        private void StreamPhases(byte phases)
        {
            // Register 0x2A holds both phases; the default refmark info has bit 7 clear, so the
            // readhead moves forwards.
            Dongle.Readhead.Fpga[0x2A] = phases;
            int start = -1, end = -1;
            // Forwards, the reported start is the low nibble and the end the high nibble, the
            // reverse of the backwards case.
            WaitFor(() => streamed.TryGetValue(StreamData.StartRefMarkPhase, out start) && start == (phases & 0x0F)
                && streamed.TryGetValue(StreamData.EndRefMarkPhase, out end) && end == phases >> 4);
            // Snapshot the count so the next wait needs an error status streamed after these
            // phases were seen.
            int seen = errorStatusCount;
            WaitFor(() => errorStatusCount > seen);
        }
    }
}
