using Meltazo.Encoders.ProtocolManager;
using System;
using System.Linq;

namespace Meltazo.Encoders.UsbDongle
{
    /// <summary>
    /// Defines the specific device interface commands sent to the USB dongle.
    /// </summary>
    public class DongleInterface
    {
        /*
         * Bitmasks for variant information.
         */
        private const int HardwareVariantMask = 0xF;
        private const int FirmwareVariantShift = 4;
        private const int AdcMsbyteShift = 8;

        /*
         * Bitmasks for the LED colour commands.
         */
        private const int SetLedColorMask = 0x80;

        private SerialComs serialComs;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DongleInterface(ref SerialComs serial)
        {
            // The ref only applies during this call. The field keeps the same SerialComs object
            // the caller passed.
            serialComs = serial;
        }

        /// <summary>
        /// Get the software version loaded onto the PIC on the dongle.
        /// </summary>
        /// <param name="version">PIC software version number</param>
        /// <returns>true if success, false if not</returns>
        public bool GetPicSoftwareVersion(out byte version)
        {
            // The output is set first so that callers get 0 whenever false is returned.
            version = 0;

            bool success = false;
            bool ioSuccess = false;
            int outRetDataFieldCount = 0;
            bool outRetCheckSumPass = false;
            bool outRetTimerTimeout = true;

            // Set the command to request the software version.
            byte[] command = new byte[]
            {
                (byte)(SerialFrameCommand.ReadPicVersion)        
            };

            // Get the version of the PIC software.
            ioSuccess = serialComs.WriteFrame(command);
            // No read is attempted if the command could not be written.
            if (ioSuccess)
            {
                byte[] retData = serialComs.ReadDataField(out outRetDataFieldCount, out outRetCheckSumPass, out outRetTimerTimeout);
                // The reply must hold exactly two data bytes. The version is the second one.
                success = ioSuccess && outRetCheckSumPass && !outRetTimerTimeout && (outRetDataFieldCount == 2);
                if (success)
                {
                    version = retData[1];                    
                }                
            }

            return success;
        }

        /// <summary>
        /// Gets the USB dongle variant.
        /// </summary>
        /// <param name="hwVariant">Dongle hardware variant</param>
        /// <param name="fwVariant">Dongle software variant</param>
        /// <returns>true if success, false if not</returns>
        public bool GetDongleVariant(out DongleHardwareVariant hwVariant, out DongleSoftwareVariant fwVariant)
        {
            // Both outputs stay Unknown whenever false is returned.
            hwVariant = DongleHardwareVariant.Unknown;
            fwVariant = DongleSoftwareVariant.Unknown;

            bool success = false;
            bool ioSuccess = false;
            int outRetDataFieldCount = 0;
            bool outRetCheckSumPass = false;
            bool outRetTimerTimeout = true;

            // Set the command to request the dongle variant.
            byte[] command =
            {
                (byte)(SerialFrameCommand.ReadDongleVariant)          
            };

            // Get the variant ID from the USB dongle.
            ioSuccess = serialComs.WriteFrame(command);
            if (ioSuccess)
            {
                byte[] retData = serialComs.ReadDataField(out outRetDataFieldCount, out outRetCheckSumPass, out outRetTimerTimeout);
                // The reply must pass the checksum, arrive before the timeout and hold exactly two
                // data bytes. The variant is taken from the second byte.
                success = ioSuccess && outRetCheckSumPass && !outRetTimerTimeout && (outRetDataFieldCount == 2);
                if (success)
                {
                    // Currently Exposed is only the dongle Hardware and firmware types.
                    hwVariant = (DongleHardwareVariant)(retData[1] & HardwareVariantMask);
                    // Both variants are packed into one byte: the low nibble is the hardware
                    // variant and the high nibble the firmware variant. Because the source is a
                    // byte, each value is in the range 0 to 15. For example, 0x23 gives hardware 3
                    // and firmware 2.
                    fwVariant = (DongleSoftwareVariant)(retData[1] >> FirmwareVariantShift);
                }
            }

            return success;
        }

        /// <summary>
        /// Gets the power supply voltage from the USB dongle.
        /// </summary>
        /// <param name="supplyVoltage">Power supply voltage in Volts</param>
        /// <returns>true if success, false if not</returns>
        public bool GetPowerSupplyVoltage(out double supplyVoltage)
        {
            supplyVoltage = 0.0;

            bool success = false;
            bool ioSuccess = false;
            int outRetDataFieldCount = 0;
            int adcValue = 0;
            bool outRetCheckSumPass = false;
            bool outRetTimerTimeout = true;

            // Set the command to request the power supply voltage.
            byte[] command =
            {
                (byte)(SerialFrameCommand.ReadPowerSupplyVoltage)        
            };

            // Get the voltage adc reading from the USB dongle.
            ioSuccess = serialComs.WriteFrame(command);
            if (ioSuccess)
            {
                byte[] retData = serialComs.ReadDataField(out outRetDataFieldCount, out outRetCheckSumPass, out outRetTimerTimeout);
                // The voltage reply must hold exactly three data bytes, with the reading in the
                // second and third.
                success = ioSuccess && outRetCheckSumPass && !outRetTimerTimeout && (outRetDataFieldCount == 3);
                if (success)
                {
                    /*
                     * The returned value is an ADC reading, scaled here to the input system voltage (Speed).
                     */
                    adcValue = retData[1];
                    // The reading arrives low byte first: byte 1 is the low byte and byte 2 the
                    // high byte. For example, 0xFF and 0x01 combine to 0x01FF, which is 511.
                    adcValue = retData[2] << AdcMsbyteShift | adcValue;
                    // A full-scale reading of 1023 maps to 6.6 V. For example, 511 gives about
                    // 3.297 V.
                    supplyVoltage = (6.6 / 1023) * adcValue;  // The ADC is 10bit
                    // The voltage is rounded to one decimal place, so 3.297 becomes 3.3.
                    supplyVoltage = Math.Round(supplyVoltage, 1);
                }
            }

            return success;
        }

        /// <summary>
        /// Turns the led on the dongle on and sets the colour
        /// </summary>
        /// <param name="color">The colour to set the led</param>
        /// <returns>true if success, false if not</returns>
        public bool SetDongleLedColor(DongleLedColor color)
        {
            bool success = false;

            // Set the command to set the Led colour.
            byte[] command =
            {
                (byte)(SerialFrameCommand.SetLedColor),
                (byte)((int)color | SetLedColorMask)
            };

            // The colour byte always has the 0x80 bit set. The off command sends 0, which leaves
            // that bit clear.
            success = serialComs.WriteFrame(command);

            return success;
        }

        /// <summary>
        /// Turns the led on the dongle to blank (off)
        /// </summary>
        /// <returns>true if success, false if not</returns>
        public bool UnSetDongleLedColor()
        {
            bool success = false;

            // Set the command to set the Led to blank (off).
            byte[] command =
            {
                (byte)(SerialFrameCommand.SetLedColor),
                0
            };

            success = serialComs.WriteFrame(command);

            return success;
        }
    }
}
