/*
 * Tests the readhead command layer against the simulated dongle. Each test seeds the simulated
 * readhead's identity fields, FPGA and EEPROM byte arrays or ADC value, calls the readhead methods
 * over the shared LIN link, then asserts both what the methods return and what the simulation
 * ended up storing. Reads are checked against the seeded bytes. Writes are checked by inspecting
 * the stored registers or by reading the value back. Commands whose effect appears only later are
 * awaited with WaitFor polling on the simulation, and the busy-finished event is awaited with a
 * timeout.
 */
using System;
using System.Threading;
using Meltazo.Encoders.Swift;
using Xunit;

namespace Meltazo.Encoders.Tests
{
    /// <summary>
    /// Readhead identity, configuration and commands (Interfaces, AcidInterface, TonicReadhead, EchoToTonicReadhead).
    /// </summary>
    public class ReadheadTests : DongleTest
    {
        /// <summary>
        /// xUnit builds a new test class instance for every test, so each test gets its own
        /// AcidInterface over the base class's LIN link.
        /// </summary>
        private AcidInterface readhead;

        public ReadheadTests()
        {
            // Lin is passed by ref, so the interface works on the same link field the base class
            // holds.
            readhead = new AcidInterface(ref Lin);
        }

        [Fact]
        public void ReadsTheIdentity()
        {
            string serialNumber = null;
            DeviceType deviceType = DeviceType.Unknown;
            AcidFirmwareVariant firmwareVariant = AcidFirmwareVariant.Unknown;
            AcidHardwareVariant hardwareVariant = AcidHardwareVariant.Unknown;
            byte softwareVersion = 0, softwareVariant = 0, codeVersion = 0, errorStatus = 0;
            // The expected values at the end are exactly the bytes seeded here: the serial number
            // is PicId, the software variant is PicCodeVariant, and the code version and error
            // status are the bytes at FPGA 0x21 and 0x22.
            Dongle.Readhead.PicId = "AB1234";
            Dongle.Readhead.PicSoftwareVersion = 0x31;
            Dongle.Readhead.PicCodeVariant = 0x03;
            Dongle.Readhead.Fpga[0x1F] = 0x04;
            Dongle.Readhead.Fpga[0x20] = 0x31;
            Dongle.Readhead.Fpga[0x21] = 0x2A;
            Dongle.Readhead.Fpga[0x22] = 0x44;

            Assert.True(readhead.GetEpdSerialNumber(ref serialNumber));
            Assert.True(readhead.GetDeviceType(ref deviceType));
            Assert.True(readhead.GetDeviceFirmwareVariant(ref firmwareVariant));
            Assert.True(readhead.GetDeviceHardwareVariant(ref hardwareVariant));
            Assert.True(readhead.GetDeviceSoftwareVersion(ref softwareVersion));
            Assert.True(readhead.GetDeviceSoftwareVariant(ref softwareVariant));
            Assert.True(readhead.GetFPGACodeVersion(ref codeVersion));
            Assert.True(readhead.GetFPGAErrorStatus(ref errorStatus));

            Assert.Equal("AB1234", serialNumber);
            Assert.Equal(DeviceType.REF, deviceType);
            Assert.Equal(AcidFirmwareVariant.HighRes, firmwareVariant);
            Assert.Equal(AcidHardwareVariant.DOP, hardwareVariant);
            Assert.Equal(new byte[] { 0x31, 0x03, 0x2A, 0x44 }, new byte[] { softwareVersion, softwareVariant, codeVersion, errorStatus });
        }

        [Fact]
        public void ReadsTheConfigurationFromFpgaAndEeprom()
        {
            X4Interpolation x4 = X4Interpolation.Disabled;
            int factor = 0, stepSize = 0;
            RetimeRate fpgaRate = RetimeRate.Unknown, eepromRate = RetimeRate.Unknown;
            ReferenceMarkStyle refmark = ReferenceMarkStyle.Standard;
            ErrorLineConfiguration errorLine = ErrorLineConfiguration.LineDriven;
            ErrorMask mask = new ErrorMask();
            AcidLimitsPolarity polarity = AcidLimitsPolarity.ActiveHigh;
            // By the bit layout stated in the write test, 0xB1 is 0x80 | 0x20 | 0x10 | 0x01: limit
            // active low, wide reference mark, tri-state error line and x4 interpolation, with the
            // low pass filter bits 0x0C clear.
            Dongle.Readhead.Fpga[0x01] = 0xB1;
            Dongle.Readhead.Eeprom[0x03] = 0x10;

            Assert.True(readhead.GetX4Interpolation(MemoryArea.FGPA, ref x4));
            Assert.True(readhead.GetTrackerStepSize(MemoryArea.FGPA, ref stepSize));
            Assert.True(readhead.GetInterpolationFactor(MemoryArea.FGPA, ref factor));
            Assert.True(readhead.GetRetimingRate(MemoryArea.FGPA, ref fpgaRate));
            // The same call is made on EEPROM, which gives x2 while FPGA gives x10, showing that
            // the memory area argument chooses which store is read.
            Assert.True(readhead.GetRetimingRate(MemoryArea.EEPROM, ref eepromRate));
            Assert.True(readhead.GetWideReferenceMark(MemoryArea.FGPA, ref refmark));
            Assert.True(readhead.GetErrorLineConfiguration(MemoryArea.FGPA, ref errorLine));
            Assert.True(readhead.GetErrorMask(MemoryArea.FGPA, ref mask));
            Assert.True(readhead.GetLimitSwitchPolarity(MemoryArea.FGPA, ref polarity));

            Assert.Equal(X4Interpolation.Enabled, x4);
            // 0xCE3 is 3299. Under the factor expression used later in this class, 412416 / 3298.5
            // * 8 ≈ 1000.3, which truncates to the listed factor 1000.
            Assert.Equal(0xCE3, stepSize);
            Assert.Equal(1000, factor);
            Assert.Equal(RetimeRate.x10, fpgaRate);
            Assert.Equal(RetimeRate.x2, eepromRate);
            Assert.Equal(ReferenceMarkStyle.Wide, refmark);
            Assert.Equal(ErrorLineConfiguration.TriState, errorLine);
            Assert.Equal(AcidLimitsPolarity.ActiveLow, polarity);
            Assert.True(mask.Errors && mask.Aoc && mask.Overspeed && mask.ReferenceMarkError);
            Assert.False(mask.QuadratureError || mask.HighSignal || mask.LowSignal);
        }

        [Fact]
        public void WritesTheConfigurationAndVerifiesIt()
        {
            int factor = 0;

            // Each setter returns true only as the first half of the check. The stored bytes and
            // the read-back below confirm that the write actually landed.
            Assert.True(readhead.SetEpdSerialNumber("ZX9876"));
            Assert.True(readhead.SetInterpolationFactor(MemoryArea.FGPA, 2000));
            Assert.True(readhead.SetX4Interpolation(MemoryArea.FGPA, X4Interpolation.Enabled));
            Assert.True(readhead.SetWideReferenceMark(MemoryArea.FGPA, ReferenceMarkStyle.Wide));
            Assert.True(readhead.SetErrorLineConfiguration(MemoryArea.FGPA, ErrorLineConfiguration.TriState));
            Assert.True(readhead.SetLimitSwitchPolarity(MemoryArea.FGPA, AcidLimitsPolarity.ActiveLow));
            // Factor x2000 with rate x10 must produce the low pass filter bits 0x0C, the value
            // called filter 3 in the expected register byte.
            Assert.True(readhead.SetLowPassFilter(MemoryArea.FGPA, InterpolationFactor.x2000, RetimeRate.x10));
            Assert.True(readhead.SetRetimingRate(MemoryArea.EEPROM, RetimeRate.x25));

            Assert.Equal("ZX9876", Dongle.Readhead.PicId);
            Assert.True(readhead.GetInterpolationFactor(MemoryArea.FGPA, ref factor));
            Assert.Equal(2000, factor);
            // Limit active low, wide refmark, tri-state error line, low pass filter 3, x4 interpolation.
            Assert.Equal(0x80 | 0x20 | 0x10 | 0x0C | 0x01, Dongle.Readhead.Fpga[0x01]);
            Assert.Equal(130, Dongle.Readhead.Eeprom[0x03]);
        }

        [Fact]
        public void AcidSecurityFlagVxAdcAndTonicCalAgc()
        {
            EepromSecurityFlag flag = EepromSecurityFlag.Locked;
            double vxVoltage = 0;
            // The handler is attached before the toggle command is sent, so the busy-finished
            // event cannot fire before anyone is listening.
            ManualResetEventSlim busyFinished = new ManualResetEventSlim();
            readhead.AcidBusyFinished += (sender, e) => busyFinished.Set();
            Dongle.Readhead.VxAdc = 0x2F3;

            Assert.True(readhead.SetEEPROMSecurityFlag(EepromSecurityFlag.Unlocked));
            Assert.True(readhead.GetEEPROMSecurityFlag(ref flag));
            Assert.Equal(EepromSecurityFlag.Unlocked, flag);
            Assert.True(readhead.ReadVXADC(ref vxVoltage));
            // The expected value is a single-precision product because of the f suffix, so the
            // check at six decimals expects the readhead to use the same float constant: 0x2F3 =
            // 755 gives about 2.32478 V.
            Assert.Equal(0.003079179f * 0x2F3, vxVoltage, 6);

            Assert.True(readhead.ToggleTonicCal_AGC(TonicCal_AGC.ToggleAGCLine));
            WaitFor(() => Dongle.Readhead.TonicCalAgcLines == 0x01);
            // The event is waited on for up to ten seconds, so a missing event fails the test
            // instead of hanging it.
            Assert.True(busyFinished.Wait(10000));
        }

        [Fact]
        public void TonicCommandsDirectAndEchoed()
        {
            TonicReadhead tonic = new TonicReadhead(ref Lin);
            EchoToTonicReadhead echo = new EchoToTonicReadhead(ref Lin);

            Assert.True(tonic.SwitchVXoutput(VxSignal.SIN2VPP));
            WaitFor(() => Dongle.Readhead.LastTonicCommand != null);
            Assert.Equal(new byte[] { 0x06, 0x06 }, Dongle.Readhead.LastTonicCommand);

            Assert.True(echo.ToggleAGCState(AGCState.AGCoff));
            // The echoed path sets LastTonicCommandEchoed. The direct calibration command below is
            // awaited by that flag clearing, which shows that the direct path does not echo.
            WaitFor(() => Dongle.Readhead.LastTonicCommandEchoed);
            Assert.Equal(new byte[] { 0x01, 0x02 }, Dongle.Readhead.LastTonicCommand);

            Assert.True(tonic.CalbrationCommand(TonicCalibrationSettings.CalibrationPhaseTwo));
            WaitFor(() => !Dongle.Readhead.LastTonicCommandEchoed);
            Assert.Equal(new byte[] { 0x00, 0x08 }, Dongle.Readhead.LastTonicCommand);
        }

        [Fact]
        public void ConfigurationRulesAndErrorPaths()
        {
            int factor = 0;
            RetimeRate rate = RetimeRate.x0;

            // A retiming rate with no register value throws.
            Exception thrown = Assert.Throws<Exception>(() => readhead.SetRetimingRate(MemoryArea.FGPA, RetimeRate.Unknown));
            // The exact message text is compared, so changing the exception text breaks this test.
            Assert.Equal("Unknow retiming rate", thrown.Message);

            // A register value that is no retiming rate reads as Unknown.
            Dongle.Readhead.Fpga[0x03] = 0x55;
            Assert.True(readhead.GetRetimingRate(MemoryArea.FGPA, ref rate));
            Assert.Equal(RetimeRate.Unknown, rate);

            // With an unknown speed the low pass filter is not written.
            Dongle.Readhead.Fpga[0x01] = 0x5A;
            Assert.False(readhead.SetLowPassFilter(MemoryArea.FGPA, InterpolationFactor.Unknown, RetimeRate.x10));
            Assert.Equal(0x5A, Dongle.Readhead.Fpga[0x01]);

            // A step size that gives no listed factor reads one less (firmware rounding).
            Dongle.Readhead.Fpga[0x08] = 0xBB;
            Dongle.Readhead.Fpga[0x0B] = 0x8F;
            Assert.True(readhead.GetInterpolationFactor(MemoryArea.FGPA, ref factor));
            // With step 0xBB8 = 3000, 412416 / 2999.5 * 8 ≈ 1099.96 truncates to 1099, and the
            // expectation is one less, 1098.
            Assert.Equal((int)(412416d / (0xBB8 - 0.5) * 8) - 1, factor);

            // A zero step size gives no factor.
            Dongle.Readhead.Fpga[0x08] = 0;
            Dongle.Readhead.Fpga[0x0B] = 0;
            Assert.False(readhead.GetInterpolationFactor(MemoryArea.FGPA, ref factor));
            // Before this call factor held 1098 from the previous step, so expecting 0 shows that
            // a failed read resets the output rather than leaving the old value.
            Assert.Equal(0, factor);
        }
    }
}
