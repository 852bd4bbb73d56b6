/*
 * Declares shared types for the USB dongle code: LED colours, streaming operations and error
 * codes, and a struct holding device and dongle variant data.
 */
using System.IO.Ports;
using Meltazo.Encoders.ProtocolManager;
using Meltazo.Encoders.Swift;

namespace Meltazo.Encoders.UsbDongle
{
    /// <summary>
    /// SetDongleLedColor ORs the value with 0x80, so Blue (1) is sent as 0x81.
    /// </summary>
    public enum DongleLedColor
    {
        blank,
        Blue,
        Red,
        Green,
        White
    }

    // Error codes returned by the dongle for streaming commands.
    public enum StreamErrors
    {
        /// <summary>
        /// LoadStreamingCommand succeeds only when the dongle returns NoError.
        /// </summary>
        NoError = 0,
        TimedOut = 1,
        BufferFull = 2,
        Known = 3
    }

    // Streaming operations sent to the dongle.
    public enum StreamOperation
    {
        /// <summary>
        /// SendStreamingFrame puts the value in the high nibble: Start (3) becomes 0x30.
        /// </summary>
        Load = 1,
        Reset = 2,
        Start = 3,
        Stop = 4,
        Known = 5
    }

    public struct SystemConfig
    {
            // Dongle variant values.
            public string DeviceSerial;
            public DeviceType AttacthedDevice;
            public AcidHardwareVariant DeviceHardwareVariant;
            public AcidFirmwareVariant DeviceFPGAFirmwareVariant;
            public byte DeviceFPGAFirmwareVersion;
            public byte DevicePicSoftwareVersion;
            public byte DevicePicSoftwareVariant;
	        public byte DonglePicSoftwareVersion;
            public DongleHardwareVariant DongleHardwareVariant;
            public DongleSoftwareVariant DongleSoftwareVariant;
            public EepromSecurityFlag SecurityFlag;
    }
}
