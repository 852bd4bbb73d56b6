/*
 * Opens the serial port named by the first argument and builds the readhead, dongle and stream
 * manager objects on that one connection. It reads the readhead's and dongle's identity into a
 * SystemConfig and prints it. It then reads the supply voltage, sets the dongle LED, writes an
 * interpolation factor and reads it back. Finally it loads streaming commands, subscribes a
 * printing handler, streams for about one second, and prints the refmark spread before closing the
 * port.
 */
using System;
using System.Threading;
using Meltazo.Encoders.ProtocolManager;
using Meltazo.Encoders.Swift;
using Meltazo.Encoders.UsbDongle;

namespace Meltazo.Encoders.Example
{
    /// <summary>
    /// A caller's part: reads and sets a readhead and its dongle on the port named on the command line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            SerialComs serial = new SerialComs();
            // The length test runs first, so args[0] is never read when no argument is given; a
            // missing argument and a failed open both exit with code 1.
            if (args.Length == 0 || !serial.OpenComms(args[0]))
            {
                Console.WriteLine("usage: Example PORT (an open serial port of the Meltazo USB dongle)");
                return 1;
            }
            // Every object below shares this one serial connection: the LIN bus wraps it, and the
            // stream manager gets both the connection and the bus.
            LinBus lin = new LinBus(serial);
            AcidInterface readhead = new AcidInterface(ref lin);
            DongleInterface dongle = new DongleInterface(ref serial);
            StreamManager streamManager = new StreamManager(ref serial, ref lin);

            SystemConfig config = new SystemConfig();
            // Each read fills a SystemConfig field in place through ref, so the config holds
            // whatever the interface wrote there.
            readhead.GetEpdSerialNumber(ref config.DeviceSerial);
            readhead.GetDeviceType(ref config.AttacthedDevice);
            readhead.GetDeviceHardwareVariant(ref config.DeviceHardwareVariant);
            readhead.GetDeviceFirmwareVariant(ref config.DeviceFPGAFirmwareVariant);
            readhead.GetFPGACodeVersion(ref config.DeviceFPGAFirmwareVersion);
            readhead.GetDeviceSoftwareVersion(ref config.DevicePicSoftwareVersion);
            readhead.GetDeviceSoftwareVariant(ref config.DevicePicSoftwareVariant);
            readhead.GetEEPROMSecurityFlag(ref config.SecurityFlag);
            // With out parameters, the language requires the dongle methods to assign these fields
            // before returning.
            dongle.GetPicSoftwareVersion(out config.DonglePicSoftwareVersion);
            dongle.GetDongleVariant(out config.DongleHardwareVariant, out config.DongleSoftwareVariant);
            Console.WriteLine("Readhead serial: {0}, type: {1}", config.DeviceSerial, config.AttacthedDevice);
            Console.WriteLine("Readhead hardware: {0}, FPGA firmware: {1} version {2}", config.DeviceHardwareVariant, config.DeviceFPGAFirmwareVariant, config.DeviceFPGAFirmwareVersion);
            Console.WriteLine("Readhead PIC software: version {0} variant {1}", config.DevicePicSoftwareVersion, config.DevicePicSoftwareVariant);
            Console.WriteLine("Readhead EEPROM: {0}", config.SecurityFlag);
            Console.WriteLine("Dongle PIC software: {0}, hardware: {1}, software: {2}", config.DonglePicSoftwareVersion, config.DongleHardwareVariant, config.DongleSoftwareVariant);

            double supplyVoltage = 0;
            dongle.GetPowerSupplyVoltage(out supplyVoltage);
            Console.WriteLine("Supply voltage: {0} V", supplyVoltage);
            Console.WriteLine("Dongle LED green: {0}", dongle.SetDongleLedColor(DongleLedColor.Green));

            int interpolationFactor = 0;
            // The enum member is cast to its int value; the write result and the value read back
            // are printed together, so a mismatch shows on the console.
            bool written = readhead.SetInterpolationFactor(MemoryArea.FGPA, (int)InterpolationFactor.x2000);
            readhead.GetInterpolationFactor(MemoryArea.FGPA, ref interpolationFactor);
            Console.WriteLine("Interpolation factor set to 2000: {0}, read back: {1}", written, interpolationFactor);

            // The clear runs before the eight Load calls and the handler subscriptions, and all of
            // them come before streaming starts.
            streamManager.ClearStreamingCommands();
            streamManager.StreamDongle.LoadReadRefMarkFlagforStreaming();
            streamManager.StreamDongle.LoadReadLimitFlagsforStreaming();
            streamManager.StreamDongle.LoadReadSupplyVoltageforStreaming();
            streamManager.StreamInterface.LoadRefmarkInfoforStreaming();
            streamManager.StreamInterface.LoadRefMarkPhasingForStreaming();
            streamManager.StreamInterface.LoadCordicRadiusForStreaming();
            streamManager.StreamInterface.LoadErrorRegisterForStreaming();
            streamManager.StreamInterface.LoadReadVXADCforStreaming();
            // Dongle and readhead events share one handler, so their output interleaves and is
            // told apart only by StreamValueType.
            streamManager.StreamDongle.UpdataUIStreaming += PrintStreamData;
            streamManager.StreamInterface.UpdataUIStreaming += PrintStreamData;
            streamManager.StreamInterface.ClearRefMarkSpread();

            streamManager.StartStreamingData();
            // The main thread blocks for 1000 ms while streaming runs.
            Thread.Sleep(1000);
            streamManager.StopStreamingData();

            double position = 0;
            // The spread is read after streaming stops; its return value and the out position are
            // printed.
            double spread = streamManager.StreamInterface.CalculateRefMarkSpread(out position);
            Console.WriteLine("Refmark spread: {0}, position: {1}", spread, position);

            // The port is closed only on this success path, which returns 0.
            serial.CloseComms();
            return 0;
        }

        private static void PrintStreamData(object sender, StreamDataValue streamData)
        {
            Console.WriteLine("Stream {0}: {1}", streamData.StreamValueType, streamData.Value);
        }
    }
}
