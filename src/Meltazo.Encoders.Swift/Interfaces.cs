using System;
using System.Linq;
using System.Text;
using System.Threading;
using static Meltazo.Encoders.Swift.Swift;

namespace Meltazo.Encoders.Swift
{
    /// <summary>
    /// Provides the high level access to configure the Swift Encoder Head
    /// </summary>
    public class Interfaces : HandleLinFrames
    {
        #region constant declarations

        private const int MaxStreamCommands = 6;
        /// <summary>
        /// Milliseconds waited after a write before reading the register back to verify it.
        /// </summary>
        private const int WriteTime = 200;
        /// <summary>
        /// interpolation % 16 picks the init config: 4 gives 1, 8 gives 3, 12 gives 2, anything
        /// else 0.
        /// </summary>
        private const int ModLevel = 16;
        /// <summary>
        /// Numerator shared by the step size, the boundary and the reverse factor calculation.
        /// </summary>
        private const double LutMaxx256 = 412416d;
        private const byte InitConfig1 = 1;
        private const byte InitConfig2 = 3;
        private const byte InitConfig3 = 2;
        private const byte Remainder4 = 4;
        private const byte Remainder8 = 8;
        private const byte Remainder12 = 12;
        private const int Interpolation400 = 400;
        private const int Interpolation800 = 800;
        private const int Interpolation2000 = 2000;
        /// <summary>
        /// Interpolation is divided by 8 for the step size and the 45 degree marker, and multiplied
        /// back when reading.
        /// </summary>
        private const double ConversionFactor = 8d;
        private const int WideReferenceMarkMarkerMinus1 = 511;
        /// <summary>
        /// GeneralRegisterTwo bits: 0 for x4 interpolation, 4 for tri-state error line, 5 for wide
        /// reference mark.
        /// </summary>
        private const byte X4InterpolationBit = 1;
        private const byte ErrorLineTriState = 16;
        private const byte WideReferenceMarkBit = 32;
        /// <summary>
        /// FPGA writes address twice the register number plus this. Reads leave it off.
        /// </summary>
        protected const byte FPGAWriteOffset = 128;
        /// <summary>
        /// FPGA register numbers are doubled on the wire. Example: 0x0B is sent as 0x16.
        /// </summary>
        public const byte FPGARegisterMultiplier = 2;
        protected const string UnKnownRetimeRate = "Unknow retiming rate";
        protected const byte LowPassFilter1 = 1;
        protected const byte LowPassFilter2 = 2;
        protected const byte LowPassFilter3 = 3;
        /// <summary>
        /// Bit 7 of GeneralRegisterTwo, set for active-low limit switches.
        /// </summary>
        private const byte LimitSwitchActiveLow = 128;
        private const byte ErrorLineInverted = 64;
        private const byte AdcError = 1;
        private const byte DualLimit = 1;
        /// <summary>
        /// 0xF3 clears bits 2 and 3 of GeneralRegisterTwo, where the filter cut-off sits.
        /// </summary>
        private const byte LowPassFilterMask = 243;
        /// <summary>
        /// Register codes per retiming rate. Get and Set use the same table, and any other code
        /// reads back as Unknown.
        /// </summary>
        private const byte X50RetimeLookup = 129;
        private const byte X40RetimeLookup = 1;
        private const byte X25RetimeLookup = 130;
        private const byte X20RetimeLookup = 2;
        private const byte X14RetimeLookup = 131;
        private const byte X12RetimeLookup = 3;
        private const byte X10RetimeLookup = 132;
        private const byte X8RetimeLookup = 133;
        private const byte X6RetimeLookup = 6;
        private const byte X5RetimeLookup = 136;
        private const byte X4RetimeLookup = 8;
        private const byte X3RetimeLookup = 12;
        private const byte X2RetimeLookup = 16;
        private const byte X1RetimeLookup = 32;
        private const byte X0RetimeLookup = 0;
        /// <summary>
        /// Per-rate factors for GetMaximiumSpeed, from x50 (36) down to x1 (0.9375). x0 has none
        /// and uses 0.
        /// </summary>
        private const double RetimingValue1 = 36; 
        private const double RetimingValue2 = 30;
        private const double RetimingValue3 = 18;
        private const double RetimingValue4 = 15;
        private const double RetimingValue5 = 12;
        private const double RetimingValue6 = 10;
        private const double RetimingValue7 = 9;
        private const double RetimingValue8 = 7.2;
        private const double RetimingValue9 = 5;
        private const double RetimingValue10 = 4.5;
        private const double RetimingValue11 = 3.75; 
        private const double RetimingValue12 = 2.5;
        private const double RetimingValue13 = 1.875;
        private const double RetimingValue14 = 0.9375;
        /// <summary>
        /// Frame IDs before AddParityBits adds the two parity bits.
        /// </summary>
        protected const byte SWIFrameID = 32;
        protected const byte RefreshFPGAFrameID = 33;
        protected const byte WriteEEPROMDataFrameID = 34;
        protected const byte WriteFPGADataFrameID = 35;
        protected const byte ReadFPGARegisterFrameID = 36;
        protected const byte ReadEEPROMRegisterFrameID = 37;
        protected const byte SetLedColourFrameID = 38;
        protected const byte SetPICIDNumberFrameID = 39;
        protected const byte UpdateOffsetTrimValuesFrameID = 40;
        protected const byte UpdatePWMFrameID = 41;
        protected const byte SetEEPROMSecurityFlagFrameID = 44;
        protected const byte GetRequestedFPGADataFrameID = 48;
        protected const byte GetRequestedEEPROMDataFrameID = 49;
        protected const byte GetPICSoftwareVersionFrameID = 52;
        protected const byte GetPICCodeVariantFrameID = 53;
        protected const byte GetPicIdNumberFrameID = 54;
        protected const byte GetErrorStateFrameID = 55;
        protected const byte ConfirmLastFrameID = 56;
        protected const byte UpdateOffsetValuesResultFrameID = 64;
        protected const byte ReadVXInputFrameID = 58;
        protected const byte ToggleTonicCal_AGCFrameID = 42;
        /// <summary>
        /// Step size and boundary are split into bits 12 and up, bits 4 to 11 and a low nibble.
        /// Both low nibbles share StepSizeAndBoundryLSB, with the step size in the upper half.
        /// </summary>
        private const byte MSBBitShift = 12;
        private const byte MiddleBitShift = 4;
        private const byte StepSizeLSBBitShift = 4;
        private const byte X45DegreeMarkerBitShift = 2;
        private const byte WideReferenceMarkerBitShift = 1;
        private const byte LowPassFilterCutOffBitShift = 2;
        private const byte TriStateBitShift = 4;
        private const byte CordicAngleLSBBitShit = 4;
        private const byte CordicAngleMSBBitShit = 2;
        private const byte CordicRadiusMSBBitShift = 4;
        private const byte ADCLSBBitShift = 4;
        private const byte AngleQuadrantLSBBitShift = 3;
        private const byte X45DegreeMarkerEndBitShift = 3;
        private const byte VariantBitShift = 4;
        /// <summary>
        /// The init config occupies bits 6 and 7 of GeneralRegisterThree.
        /// </summary>
        private const byte TrackerInitialisationBitShift = 6;
        private const byte ADCMSBBitShift = 8;
        private const byte EnableSWI = 1;
        private const byte DisableSWI = 2;
        /// <summary>
        /// Error mask bits, highest first. Bit 6 has no meaning here.
        /// </summary>
        private const byte ErrorActive = 128;
        private const byte QuadraturError = 32;
        private const byte AOC = 16;
        private const byte Overspeed = 8;
        private const byte ReferenceMarkError = 4;
        private const byte HighSignalError = 2;
        private const byte LowSignalError = 1;
        /// <summary>
        /// Marks a filter cut-off that could not be chosen. Real cut-offs are 0 to 3.
        /// </summary>
        protected byte UnknownSetting = 255;
        /// <summary>
        /// Added before truncation so the step size rounds to nearest.
        /// </summary>
        private double RoundUp = 0.5;
        #endregion

        /// <summary>
        /// Constructor, Takes a lin bus class and passes it onto the base class HandleLinFrames class to use
        /// </summary>
        /// <param name="lin">Lin Bus class for encoder communications</param>
        public Interfaces(ref ProtocolManager.LinBus lin)
            : base(ref lin)
        {

        }



        #region Accessor Functions - Device Functions


        /// <summary>
        /// This provides an externally accessable function to get the pic id number stored in the EPD if one exists
        /// </summary>
        /// <param name="serialNumber">serialNumber string to return the serial number as a string</param>
        /// <returns>Returns false on Lin Comms failure, true if communications succeeded</returns>
        public bool GetEpdSerialNumber(ref string serialNumber)
        {
            byte[] response;
            bool linCommsStatus = false;
            bool linFunctionState = true;
            int responseCount = 0;

            // Stays empty unless the read succeeds.
            serialNumber = string.Empty;

            // Create a get PIC id number command
            byte[] command = CreateReadLinCommand(GetPicIdNumberFrameID, (byte)LinDataFieldLength.SevenByte);

            // Send the PIC id number get 
            linCommsStatus = SendReadLinFrame(command);

            // Read the response from the EPD
            response = ReadDataField(out responseCount, out linFunctionState);

            // Check the state of the LIN comms
            if (linFunctionState == false)
            {
                // Build the serial number from the returned characters
                serialNumber = string.Format("{0}{1}{2}{3}{4}{5}", (char)response[1], (char)response[2], (char)response[3], (char)response[4], (char)response[5], (char)response[6]);
                
            }

            // Inverted because the flag reports an error, and only that flag decides the result.
            // The six characters come from response positions 1 to 6, each byte cast straight to a
            // char.
            return !linFunctionState;
        }

        /// <summary>
        /// This provides an externally accessable function to get the encoder head device type
        /// </summary>
        /// <param name="deviceType">The device type will be returned here</param>
        /// <returns>Returns false on Lin Comms failure, true if communications succeeded</returns>
        public bool GetDeviceType(ref DeviceType deviceType)
        {
            bool linCommsStatus = false;
            byte data = 0;
            byte deviceTypeByte = 0;

            // Left as Unknown when the read fails.
            deviceType = DeviceType.Unknown;
            linCommsStatus = ReadFPGAEEPROMRegister(MemoryArea.FGPA, FPGAEEPROMRegisterMap.FPGAVariantNumberDeviceType, ref data);

            // Check the read was successful
            if (linCommsStatus == true)
            {
                // Upper nibble is the firmware variant and lower nibble the device type. Example:
                // 0x32 gives variant 3 (HighRes) and type 2 (Tonic).
                byte variant = (byte)(data >> VariantBitShift);
                // Subtracting the shifted variant leaves only the low nibble.
                deviceTypeByte = (byte)(data - (variant << VariantBitShift));
                deviceType = (DeviceType)deviceTypeByte;
            }

            return linCommsStatus;
        }

        /// <summary>
        /// This provides an externally accessable function to get the encoder head device firmware variant
        /// </summary>
        /// <param name="variant">The device firmware variant will be returned here</param>
        /// <returns>Returns false on Lin Comms failure, true if communications succeeded</returns>
        public bool GetDeviceFirmwareVariant(ref AcidFirmwareVariant variant)
        {
            bool linCommsStatus = false;
            byte data = 0;

            variant = AcidFirmwareVariant.Unknown;

            linCommsStatus = ReadFPGAEEPROMRegister(MemoryArea.FGPA, FPGAEEPROMRegisterMap.FPGAVariantNumberDeviceType, ref data);

            // Check the read was successful
            if (linCommsStatus == true)
            {
                // Same register as GetDeviceType, upper nibble only.
                byte firmewareVariant = (byte)(data >> VariantBitShift);
                variant = (AcidFirmwareVariant)firmewareVariant;
            }

            return linCommsStatus;
        }

        /// <summary>
        /// This provides an externally accessable function to get the encoder head device hardware variant
        /// </summary>
        /// <param name="variant">The device hardware variant will be returned here</param>
        /// <returns>Returns false on Lin Comms failure, true if communications succeeded</returns>
        public bool GetDeviceHardwareVariant(ref AcidHardwareVariant variant)
        {
            bool linCommsStatus = false;
            byte data = 0;

            // Left as Std, not Unknown, when the read fails.
            variant = AcidHardwareVariant.Std;

            linCommsStatus = ReadFPGAEEPROMRegister(MemoryArea.FGPA, FPGAEEPROMRegisterMap.HardwareTypes, ref data);

            // Check the read was successful
            if (linCommsStatus == true)
            {

                // The upper four bits are ignored. Example: 0x24 gives DOP.
                variant = (AcidHardwareVariant)(data & 15);
            }

            return linCommsStatus;
        }

        /// <summary>
        /// This provides an externally accessable function to get the encoder head device software version
        /// </summary>
        /// <param name="Version">Version passed in as reference, then updated if command successful</param>
        /// <returns>true if Version updated, false if comms error</returns>
        public bool GetDeviceSoftwareVersion(ref byte Version)
        {
            byte[] response;
            bool linCommsStatus = false;
            bool linFunctionState = true;
            int responseCount = 0;

            // Create a get software version command
            byte[] command = CreateReadLinCommand(GetPICSoftwareVersionFrameID, (byte)LinDataFieldLength.TwoByte);

            // Send the get software version command
            linCommsStatus = SendReadLinFrame(command);

            // Read the response from the EPD
            response = ReadDataField(out responseCount, out linFunctionState);

            // Taken from response[1] even when the read failed, so rely on the return value.
            Version = response[1];

            // Check the state of the LIN comms
            return (linCommsStatus && !linFunctionState);
        }

        /// <summary>
        /// This provides an externally accessable function to get the encoder head device software variant
        /// </summary>
        /// <param name="variant">Variant passed in as reference, then updated if command successful</param>
        /// <returns>true if variant updated, false if comms error</returns>
        public bool GetDeviceSoftwareVariant(ref byte variant)
        {
            byte[] response;
            bool linCommsStatus = false;
            bool linFunctionState = true;
            int responseCount = 0;

            // Create a get software variant command
            byte[] command = CreateReadLinCommand(GetPICCodeVariantFrameID, (byte)LinDataFieldLength.TwoByte);

            // Send the get software variant command
            linCommsStatus = SendReadLinFrame(command);

            // Read the response from the EPD
            response = ReadDataField(out responseCount, out linFunctionState);

            // Also set even on a failed read.
            variant = response[1];

            // Check the state of the LIN comms
            return (linCommsStatus && !linFunctionState);
        }

        /// <summary>
        /// This provides an externally accessable function to get the encoder head device FPGA code version
        /// </summary>
        /// <param name="codeVersion">The code version will be returned here</param>
        /// <returns>Returns false on Lin Comms failure, true if communications succeeded</returns>
        public bool GetFPGACodeVersion(ref byte codeVersion)
        {
            bool linCommsStatus = false;
            byte data = 0;

            codeVersion = 0;

            linCommsStatus = ReadFPGAEEPROMRegister(MemoryArea.FGPA, FPGAEEPROMRegisterMap.FPGAFirmwareNumber, ref data);
            if (linCommsStatus == true)
            {
                codeVersion = data;
            }


            return linCommsStatus;
        }

        /// <summary>
        /// This provides an externally accessable function to get the encoder head device FPGA error status
        /// </summary>
        /// <param name="errorStatus">The error status will be returned here</param>
        /// <returns>Returns false on Lin Comms failure, true if communications succeeded</returns>
        public bool GetFPGAErrorStatus(ref byte errorStatus)
        {
            bool linCommsStatus = false;
            byte data = 0;

            // errorStatus is left unchanged when the read fails.
            linCommsStatus = ReadFPGAEEPROMRegister(MemoryArea.FGPA, FPGAEEPROMRegisterMap.ErrorStatus, ref data);
            if (linCommsStatus == true)
            {
                errorStatus = data;
            }


            return linCommsStatus;
        }

        #endregion

        #region Accessors Functions - Get Options

        /// <summary>
        /// This provides an externally accessible function to get the x4 interpolation mode enabled state
        /// </summary>
        /// <param name="memoryArea">The memory area to read (eeprom or fpga ram)</param>
        /// <param name="x4Interpolation">The state will be returned here</param>
        /// <returns>Returns false on Lin Comms failure, true if communications succeeded</returns>
        public bool GetX4Interpolation(MemoryArea memoryArea, ref X4Interpolation x4Interpolation)
        {
            bool linCommsStatus = false;
            byte data = 0;

            // Read the current data

            linCommsStatus = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, ref data);

            // x4Interpolation is untouched on failure. Bit 0 set reads as Enabled.
            if (linCommsStatus == true)
            {
                // Set x4 interpolation Disabled and test to see if its enabled
                x4Interpolation = X4Interpolation.Disabled;

                // Test to see if its enabled
                if ((data & X4InterpolationBit) == X4InterpolationBit)
                {
                    x4Interpolation = X4Interpolation.Enabled;
                }
            }

            return linCommsStatus;
        }

        /// <summary>
        /// This provides an externally accessible function to get the interpolation factor
        /// </summary>
        /// <param name="memoryArea">The memory area to read (eeprom or fpga ram)</param>
        /// <param name="interpolationFactor">The interpolation factor will be returned here</param>
        /// <returns>Returns false on Lin Comms failure, true if communications succeeded</returns>
        public bool GetInterpolationFactor(MemoryArea memoryArea, ref int interpolationFactor)
        {
            bool linCommsStatus = false;
            bool calculationSuccessful = false;
            bool interpolationFound = false;
            int trackStepSize = 0;
            interpolationFactor = 0;

            // The step size must be read first because the factor is derived from it.
            linCommsStatus = GetTrackerStepSize(memoryArea, ref trackStepSize);
            // A zero step size, for example after failed reads, returns false with factor 0.
            if (trackStepSize >= 1)
            {
                Array values = Enum.GetValues(typeof(InterpolationFactor));

                // factor = 412416 / (step - 0.5) * 8, truncated; the 0.5 undoes the rounding added
                // when writing. Example: step 3299 gives 1000.25, so 1000.
                interpolationFactor = (int)((LutMaxx256 / (trackStepSize - 0.5)) * ConversionFactor);

                // foreach casts each boxed enum value to int, which works because the enum's
                // underlying type is int.
                foreach (int sampleRate in values)
                {
                    if (interpolationFactor == sampleRate)
                    {
                        interpolationFound = true;
                    }
                }

                if (!interpolationFound)
                {
                    // Example: factor 4000 is written as step 825, which reads back as 4001.6,
                    // truncates to 4001 and is corrected here to 4000.
                    interpolationFactor = interpolationFactor - 1; // need to reduce by 1 as rounding issues in firmware cause a shift in count.
                }
                calculationSuccessful = true;

            }

            // Needs both good reads and a nonzero step size.
            return (linCommsStatus && calculationSuccessful);
        }

        /// <summary>
        /// This provides an externally accessible function to get the tracker step size
        /// </summary>
        /// <param name="memoryArea">The memory area to read (eeprom or fpga ram)</param>
        /// <param name="trackStepSize">The tracker step size will be returned here</param>
        /// <returns>Returns false on Lin Comms failure, true if communications succeeded</returns>
        public bool GetTrackerStepSize(MemoryArea memoryArea, ref int trackStepSize)
        {
            bool linCommsStatus = false;
            bool calcStatusMSB = false;
            bool calcStatusMiddle = false;
            bool calcStatusLSB = false;
            byte dataMSB = 0;
            byte dataMiddle = 0;
            byte dataLSBandBoundry = 0;
            trackStepSize = 0;

            // read MSB value
            calcStatusMSB = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.StepSizeMSB, ref dataMSB);

            // read middle value
            calcStatusMiddle = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.StepSizeMiddle, ref dataMiddle);

            // read the LSB and boundary
            calcStatusLSB = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.StepSizeAndBoundryLSB, ref dataLSBandBoundry);

            // The upper nibble of the shared LSB register holds the step size LSB. Example: 825
            // (0x339) is MSB 0, middle 0x33, LSB 9.
            trackStepSize = dataLSBandBoundry >> StepSizeLSBBitShift;
            trackStepSize = trackStepSize + (dataMiddle << MiddleBitShift);
            trackStepSize = trackStepSize + (dataMSB << MSBBitShift);

            // The sum is built even when a read failed, so check the return value.
            linCommsStatus = (calcStatusMSB && calcStatusMiddle && calcStatusLSB);

            return linCommsStatus;
        }

        /// <summary>
        /// This provides an externally accessible function to get the retiming rate
        /// </summary>
        /// <param name="memoryArea">The memory area to read (eeprom or fpga ram)</param>
        /// <param name="retimingRate">The retiming rate will be returned here</param>
        /// <returns>Returns false on Lin Comms failure, true if communications succeeded</returns>
        public bool GetRetimingRate(MemoryArea memoryArea, ref RetimeRate retimingRate)
        {
            // Any code not in the table maps to Unknown, including one left by a failed read.
            byte rateByte = 0;

            // Get the rate as a byte
            bool linCommsStatus = GetRetimingRate(memoryArea, ref rateByte);

            // Convert it to rate maximum speed
            switch (rateByte)
            {
                case X50RetimeLookup:
                    retimingRate = RetimeRate.x50;
                    break;

                case X40RetimeLookup:
                    retimingRate = RetimeRate.x40;
                    break;

                case X25RetimeLookup:
                    retimingRate = RetimeRate.x25;
                    break;

                case X20RetimeLookup:
                    retimingRate = RetimeRate.x20;
                    break;

                case X14RetimeLookup:
                    retimingRate = RetimeRate.x14;
                    break;

                case X12RetimeLookup:
                    retimingRate = RetimeRate.x12;
                    break;

                case X10RetimeLookup:
                    retimingRate = RetimeRate.x10;
                    break;

                case X8RetimeLookup:
                    retimingRate = RetimeRate.x8;
                    break;

                case X6RetimeLookup:
                    retimingRate = RetimeRate.x6;
                    break;

                case X5RetimeLookup:
                    retimingRate = RetimeRate.x5;
                    break;

                case X4RetimeLookup:
                    retimingRate = RetimeRate.x4;
                    break;

                case X3RetimeLookup:
                    retimingRate = RetimeRate.x3;
                    break;

                case X2RetimeLookup:
                    retimingRate = RetimeRate.x2;
                    break;

                case X1RetimeLookup:
                    retimingRate = RetimeRate.x1;
                    break;

                case X0RetimeLookup:
                    retimingRate = RetimeRate.x0;
                    break;

                default:
                    retimingRate = RetimeRate.Unknown;
                    break;

            }

            return linCommsStatus;
        }

        /// <summary>
        /// This provides an externally accessible function to get the retiming rate
        /// </summary>
        /// <param name="memoryArea">The memory area to read (eeprom or fpga ram)</param>
        /// <param name="retimingRate">The retiming rate will be returned here</param>
        /// <returns>Returns false on Lin Comms failure, true if communications succeeded</returns>
        public bool GetRetimingRate(MemoryArea memoryArea, ref byte retimingRate)
        {
            bool linCommsStatus = false;

            // Raw register code, not decoded.
            linCommsStatus = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.RetimeRate, ref retimingRate);

            return linCommsStatus;
        }

        /// <summary>
        /// This provides an externally accessible function to get the wide reference mark value
        /// </summary>
        /// <param name="memoryArea">The memory area to read (eeprom or fpga ram)</param>
        /// <param name="wideReferenceMark">The wide reference mark will be returned here</param>
        /// <returns>Returns false on Lin Comms failure, true if communications succeeded</returns>
        public bool GetWideReferenceMark(MemoryArea memoryArea, ref ReferenceMarkStyle wideReferenceMark)
        {
            bool linCommsStatus = false;

            byte data = 0;

            linCommsStatus = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, ref data);

            if (linCommsStatus == true)
            {
                // Set only after a good read. Bit 5 set means Wide.
                wideReferenceMark = ReferenceMarkStyle.Standard;

                if ((data & WideReferenceMarkBit) == WideReferenceMarkBit)
                {
                    wideReferenceMark = ReferenceMarkStyle.Wide;
                }
            }

            return linCommsStatus;
        }

        /// <summary>
        /// This provides an externally accessible function to get the error line configuration  
        /// </summary>
        /// <param name="memoryArea">The memory area to read (eeprom or fpga ram)</param>
        /// <param name="errorLineConfiguration">The error line configuration will be returned here</param>
        public bool GetErrorLineConfiguration(MemoryArea memoryArea, ref ErrorLineConfiguration errorLineConfiguration)
        {
            bool linCommsStatus = false;

            byte data = 0;

            linCommsStatus = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, ref data);
           
            if(linCommsStatus == true)
            {
                // Set only after a good read. Bit 4 set means TriState.
                errorLineConfiguration = ErrorLineConfiguration.LineDriven;

                if ((data & ErrorLineTriState) == ErrorLineTriState)
                {
                    errorLineConfiguration = ErrorLineConfiguration.TriState;
                }
            }

            return linCommsStatus;
        }
        
        /// <summary>
        /// This provides an externally accessible function to get the error mask 
        /// </summary>
        /// <param name="memoryArea">The memory area to read (eeprom or fpga ram)</param>
        /// <param name="errorMask">the current error mask will be returned in this structure</param>
        public bool GetErrorMask(MemoryArea memoryArea, ref ErrorMask errorMask)
        {
            // Read the current error mask settings
            byte value = 0;
            bool linCommsStatus = false;

            linCommsStatus = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.ErrorMask, ref value);

            if (linCommsStatus == true)
            {
                // Decoded only after a good read. The struct is untouched on failure.
                DecodeErrorMask(value, ref errorMask);
            }

            return linCommsStatus;
        }
        
        /// <summary>
        /// This provides an external accessable function to get the limit switch polarity
        /// </summary>
        /// <param name="memoryArea">The memory area to read (eeprom or fpga ram)</param>
        /// <param name="limitsPolarity">The polarity of the +ve and -ve limits</param>
        /// <returns>Returns false if comms failed, success otherwise</returns>
        public bool GetLimitSwitchPolarity(MemoryArea memoryArea, ref AcidLimitsPolarity limitsPolarity)
        {
            bool linCommsStatus = false;

            byte data = 0;

            linCommsStatus = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, ref data);

            if (linCommsStatus == true)
            {
                // Set only after a good read. Bit 7 set means ActiveLow.
                limitsPolarity = AcidLimitsPolarity.ActiveHigh;

                if ((data & LimitSwitchActiveLow) == LimitSwitchActiveLow)
                {                   
                    limitsPolarity = AcidLimitsPolarity.ActiveLow;                    
                }
            }

            return linCommsStatus;
        }

        #endregion

        #region Accessors Functions - Set Options

        /// <summary>
        /// This provides an externally accessible function to set the pic id number
        /// </summary>
        /// <param name="picIDNumber">The new pic id number</param>
        /// <returns>Returns true if pic id number written, or false if not</returns>
        public bool SetEpdSerialNumber(string picIDNumber)
        {
            bool success = false;
            bool readStatus = false;
            bool verifiedSuccess = false;
            byte[] serialChars = new byte[6];
            byte[] command;

            // Copies at most six characters, each truncated to one byte. A shorter string leaves
            // zero bytes, but nothing is sent unless the string has exactly six characters.
            for (int loop = 0; loop < 6 && loop < picIDNumber.Length; loop++)
            {
                serialChars[loop] = (byte)picIDNumber[loop];
            }
            // Create a set pic id number command, including the new pic id number
            command = CreateWriteLinCommand(SetPICIDNumberFrameID, serialChars);

            // Send the write LIN frame to set the PIC id number, which is six characters: write no other
            success = (picIDNumber.Length == serialChars.Length) && SendWriteLinFrame(command);

            // Check the state of the write
            if (success == true)
            {
                // After a WriteTime pause the number is read back and compared exactly, case
                // included.
                string readSerialNumber = string.Empty;
                
                // Pause for the write
                Thread.Sleep(WriteTime);
                
                // Get the pic id number
                readStatus = GetEpdSerialNumber(ref readSerialNumber);

                // Check the values are the same
                verifiedSuccess = (success && readStatus && (picIDNumber == readSerialNumber));
            }

            // false when nothing was sent, the read back failed or the text differs.
            return verifiedSuccess;
        }


        /// <summary>
        /// This provides an externally accessible function to set the interpolation factor
        /// </summary>
        /// <param name="memoryArea">The memory area to write (eeprom or fpga ram)</param>
        /// <param name="interpolation">The interpolation factor</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        public bool SetInterpolationFactor(MemoryArea memoryArea, int interpolation)
        {
            bool linCommsStatusTiming = false;
            bool linCommsStatusScale = false;
            bool linCommsStatusDegreeMarkerMakers = false;
            bool linCommsStatusState = false;
            bool success = false;
            byte initializationConfig = 0;
            bool leaveFunction = false;
            double trackerStepSize = 0;
            int boundary = 0;
            short fortyFiveDegree = 0;
            short wideReferenceMarkMarker = 0;

            // Zero or negative interpolation leaves every derived value at 0, so zeros are
            // written.
            if (interpolation > 0)
            {
                // Example for 1000: step 3299.828 (written as 3299), boundary 410767, 45 degree
                // marker 125, wide marker 123, init config 3.
                trackerStepSize = GetCalculatedTrackerStepSize(interpolation);
                boundary = GetCalculatedBoundary(trackerStepSize);
                fortyFiveDegree = GetCalculatedFortyFiveDegree(interpolation);
                wideReferenceMarkMarker = GetCalculatedWideReferenceMarkMarker(fortyFiveDegree);
            }

            // Computed for every input. Step size and boundary each read the shared LSB register
            // before writing, and the init config goes in before the markers, which keep bits 3 to
            // 7 of GeneralRegisterThree.
            initializationConfig = GetCalculatedInitConfig(interpolation);

            // Set tracker step size
            linCommsStatusTiming = SetTrackerStepSize(memoryArea, (int)trackerStepSize);

            // Set tracker step boundary
            linCommsStatusScale = SetTrackerBoundary(memoryArea, boundary);

            // Set tracker Initalisation
            linCommsStatusState = SetTrackerInitialisation(memoryArea, initializationConfig);

            // Set Degree and wide marker marker
            linCommsStatusDegreeMarkerMakers = SetDegreeMarkerAndWideReferenceMarkMaker(memoryArea, fortyFiveDegree, wideReferenceMarkMarker);
            
            // All four writes run even after a failure. success is true only if all four passed,
            // and leaveFunction holds the same value.
            leaveFunction = (linCommsStatusTiming && linCommsStatusScale && linCommsStatusDegreeMarkerMakers) ? success = linCommsStatusState : success = false;
            
            return success;
        }

        /// <summary>
        /// This provides an externally accessible function to set the x4 interpolation mode
        /// </summary>
        /// <param name="memoryArea">The memory area to write (eeprom or fpga ram)</param>
        /// <param name="x4Interpolation">The interpolation mode</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        public bool SetX4Interpolation(MemoryArea memoryArea, X4Interpolation x4Interpolation)
        {
            bool linCommsStatusRead = false;
            bool linCommsStatusWrite = false;
            bool success = false;
            byte data = 0;

            linCommsStatusRead = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, ref data);

            // Read-modify-write of the shared GeneralRegisterTwo, so the other bits come from this
            // read.
            if (linCommsStatusRead == true)
            {

                byte newData = 0;

                // Writes only when bit 0 differs from the request. XOR flips that bit and keeps
                // the rest. Example: 0x20 with x4 enabled requested writes 0x21.
                if ((((data & X4InterpolationBit) == X4InterpolationBit) && 
                    x4Interpolation == X4Interpolation.Disabled) || 
                    (((data & X4InterpolationBit) != X4InterpolationBit) && 
                    x4Interpolation == X4Interpolation.Enabled))
                {
                    newData = (byte)(data ^ X4InterpolationBit);

                    linCommsStatusWrite = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, newData);

                    success = (linCommsStatusRead && linCommsStatusWrite);
                }
                else
                {
                    // Already in the requested state, so the read alone counts as success.
                    success = linCommsStatusRead;
                }
            }

            // false when the read fails.
            return success;
        }

        /// <summary>
        /// This provides an externally accessible function to set the wide reference mark
        /// </summary>
        /// <param name="memoryArea">The memory area to write (eeprom or fpga ram)</param>
        /// <param name="wideReferenceMark">The wide reference mark</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        public bool SetWideReferenceMark(MemoryArea memoryArea, ReferenceMarkStyle wideReferenceMark)
        {
            bool linCommsStatusRead = false;
            bool linCommsStatusWrite = false;
            bool success = false;
            byte data = 0;

            linCommsStatusRead = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, ref data);

            if (linCommsStatusRead == true)
            {

                byte newData = 0;

                // Same pattern on bit 5: written only when it differs.
                if ((((data & WideReferenceMarkBit) == WideReferenceMarkBit) && 
                    wideReferenceMark == ReferenceMarkStyle.Standard) || 
                    (((data & WideReferenceMarkBit) != WideReferenceMarkBit) && 
                    wideReferenceMark == ReferenceMarkStyle.Wide))
                {
                    newData = (byte)(data ^ WideReferenceMarkBit);

                    linCommsStatusWrite = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, newData);

                    success = (linCommsStatusRead && linCommsStatusWrite);
                }
                else
                {
                    success = linCommsStatusRead;
                }
            }

            return success;
        }

        /// <summary>
        /// Sets bit 4 of GeneralRegisterTwo for TriState and clears it for LineDriven, keeping the
        /// other bits. Writes only on a change.
        /// </summary>
        public bool SetErrorLineConfiguration(MemoryArea memoryArea, ErrorLineConfiguration errorLineConfiguration)
        {
            bool linCommsStatusRead = false;
            bool linCommsStatusWrite = false;
            bool success = false;
            byte data = 0;

            linCommsStatusRead = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, ref data);

            if (linCommsStatusRead == true)
            {

                byte newData = 0;

                if ((((data & ErrorLineTriState) == ErrorLineTriState) && 
                    errorLineConfiguration == ErrorLineConfiguration.LineDriven) || 
                    (((data & ErrorLineTriState) != ErrorLineTriState) && 
                    errorLineConfiguration == ErrorLineConfiguration.TriState))
                {
                    newData = (byte)(data ^ ErrorLineTriState);

                    linCommsStatusWrite = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, newData);

                    success = (linCommsStatusRead && linCommsStatusWrite);
                }
                else
                {
                    success = linCommsStatusRead;
                }
            }

            return success;

        }

        /// <summary>
        /// This provides an externally accessable function to set the limits polarity
        /// </summary>
        /// <param name="memoryArea">The memory area to write (eeprom or fpga ram)</param>
        /// <param name="limitsPolarity">Determines the polarity of the limit commutation</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        public bool SetLimitSwitchPolarity(MemoryArea memoryArea, AcidLimitsPolarity limitsPolarity)
        {
            bool linCommsStatusRead = false;
            bool linCommsStatusWrite = false;
            bool success = false;
            byte data = 0;

            // Get the current general register two data
            linCommsStatusRead = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, ref data);

            // Check success of the read
            if (linCommsStatusRead == true)
            {
                // Check the current state and set the new data if different
                byte newData = 0;

                // Same pattern on bit 7: written only when it differs.
                if ((((data & LimitSwitchActiveLow) == LimitSwitchActiveLow) && limitsPolarity == AcidLimitsPolarity.ActiveHigh) || (((data & LimitSwitchActiveLow) != LimitSwitchActiveLow) && limitsPolarity == AcidLimitsPolarity.ActiveLow))
                {
                    // Change limit switch polarity
                    newData = (byte)(data ^ LimitSwitchActiveLow);

                    linCommsStatusWrite = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, newData);

                    // Check the write succeeded
                    success = (linCommsStatusRead && linCommsStatusWrite);
                }
                else
                {
                    success = linCommsStatusRead;
                }
            }

            return success;
        }

        /// <summary>
        /// This provides an externally accessible function to set the retiming rate
        /// </summary>
        /// <param name="memoryArea">The memory area to write (eeprom or fpga ram)</param>
        /// <param name="retimingRate">The retiming rate</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        public bool SetRetimingRate(MemoryArea memoryArea, RetimeRate retimingRate)
        {
            byte data = 0;

            // Convert the retiming rate to a lookup data value

            switch (retimingRate)
            {

                case RetimeRate.x50:
                    data = X50RetimeLookup;
                    break;

                case RetimeRate.x40:
                    data = X40RetimeLookup;
                    break;

                case RetimeRate.x25:
                    data = X25RetimeLookup;
                    break;

                case RetimeRate.x20:
                    data = X20RetimeLookup;
                    break;

                case RetimeRate.x14:
                    data = X14RetimeLookup;
                    break;

                case RetimeRate.x12:
                    data = X12RetimeLookup;
                    break;

                case RetimeRate.x10:
                    data = X10RetimeLookup;
                    break;

                case RetimeRate.x8:
                    data = X8RetimeLookup;
                    break;

                case RetimeRate.x6:
                    data = X6RetimeLookup;
                    break;

                case RetimeRate.x5:
                    data = X5RetimeLookup;
                    break;

                case RetimeRate.x4:
                    data = X4RetimeLookup;
                    break;

                case RetimeRate.x3:
                    data = X3RetimeLookup;
                    break;

                case RetimeRate.x2:
                    data = X2RetimeLookup;
                    break;

                case RetimeRate.x1:
                    data = X1RetimeLookup;
                    break;

                case RetimeRate.x0:
                    data = X0RetimeLookup;
                    break;

                default:
                    // An unlisted rate, Unknown included, throws rather than returning false.
                    throw new Exception(UnKnownRetimeRate);

            }


            // The whole RetimeRate register is replaced with the lookup code.
            bool linCommsStatusWrite = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.RetimeRate, data);

            return linCommsStatusWrite;

        }

        /// <summary>
        /// This provides an externally accessible function to Set the low pass filter
        /// </summary>
        /// <param name="memoryArea">The memory area to write (eeprom or fpga ram)</param>
        /// <param name="interpolationFactor">Interpolation factor</param>
        /// <param name="retimingRate">The retiming rate</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        public bool SetLowPassFilter(MemoryArea memoryArea, InterpolationFactor interpolationFactor, RetimeRate retimingRate)
        {

            // Returns false without any bus traffic when either input is Unknown. Otherwise bits 2
            // and 3 of GeneralRegisterTwo are replaced: 0xFF with cut-off 1 becomes 0xF7.
            bool success = false;
            bool readCommStatus = false;
            byte data = 0;

            // Caclulate the lowPassFilterCutOff variable based on the speed of operation
            byte lowPassFilterCutOff = GetCalcalutedLowPassFilerCutOff(interpolationFactor, retimingRate);
            
            // Check it isn't unknown
            if (lowPassFilterCutOff != UnknownSetting)
            {
                // Read the data in the General Register Two
                readCommStatus = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, ref data);

                // Check the read was successful
                if (readCommStatus == true)
                {
                    // Mask the low pass filter bits
                    data = (byte)(LowPassFilterMask & data);

                    // Set the low pass filter bits
                    data |= (byte)(lowPassFilterCutOff << LowPassFilterCutOffBitShift);

                    // Write the whole value back
                    success = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterTwo, data);
                }
            }

            return success;
        }
        #endregion


        #region Interface Help Functions

        /// <summary>
        /// This function gets the calculated tracker step size based on the interpolation
        /// </summary>
        /// <param name="interpolation">The interpolation factor</param>
        /// <returns>Returns the calculated tracker step size</returns>
        private double GetCalculatedTrackerStepSize(int interpolation)
        {
            double trackerStepSize = 0;

            // Example: 1000 / 8 = 125, so 412416 / 125 + 0.5 = 3299.828.
            double conversion_factor = interpolation / ConversionFactor;

            // Zero or negative input leaves 0.
            if (conversion_factor > 0)
            {
                trackerStepSize = (LutMaxx256 / conversion_factor) + RoundUp;
            }

            return trackerStepSize;
        }

        /// <summary>
        /// This function gets the calulated boundary based on the tracker step size
        /// </summary>
        /// <param name="trackerStepSize">The tracker step size</param>
        /// <returns>The boundary</returns>
        private int GetCalculatedBoundary(double trackerStepSize)
        {
            // Uses the unrounded step size. Example: 3299.828 gives 410766.586, which rounds to
            // 410767.
            double stepSize = LutMaxx256 - (trackerStepSize / 2.0) + RoundUp;
            // decimal.Round with no mode rounds halves to even.
            decimal roundedStepSize = decimal.Round((decimal)stepSize, 0);
            return (int)roundedStepSize;
        }

        /// <summary>
        /// This function gets the calculated 45 degrees markers
        /// </summary>
        /// <param name="interpolation">The interpolation factor</param>
        /// <returns>The  calculated 45 degree marker</returns>
        private short GetCalculatedFortyFiveDegree(int interpolation)
        {
            // needs to be interpolation / 8

            double fortyFive = interpolation / ConversionFactor;

            // Truncates, so 340 / 8 = 42.5 gives 42.
            return (short)fortyFive;
        }

        /// <summary>
        /// This function gets the calculated wide reference mark
        /// </summary>
        /// <param name="fortyFiveDegrees">The 45 degree marker</param>
        /// <returns>The calulated wide  reference mark</returns>
        private short GetCalculatedWideReferenceMarkMarker(int fortyFiveDegrees)
        {
            // Example: 125 gives 123.
            short wideReferenceMarkMarker = (short)(fortyFiveDegrees - 2);
            return wideReferenceMarkMarker;

        }

        /// <summary>
        /// This function gets the HWTimingInterpolation Config value to write 
        /// </summary>
        /// <param name="interpolation">The interpolation factor</param>
        /// <returns>The initialisation config value</returns>
        private byte GetCalculatedInitConfig(int interpolation)
        {
            byte initConfigValue = 0;

            // Example: 1000 % 16 = 8 gives 3, 340 % 16 = 4 gives 1, and 4096 % 16 = 0 gives 0.
            int remainder = interpolation % ModLevel;

            if (remainder == Remainder4)
            {
                initConfigValue = InitConfig1;
            }
            else if (remainder == Remainder8)
            {
                initConfigValue = InitConfig2;
            }
            else if (remainder == Remainder12)
            {
                initConfigValue = InitConfig3;
            }

            return initConfigValue;
        }

        /// <summary>
        /// This function sets the tracker step size
        /// </summary>
        /// <param name="memoryArea">The memory area to write (eeprom or fpga ram)</param>
        /// <param name="trackStepSize">Track step size</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        private bool SetTrackerStepSize(MemoryArea memoryArea, int trackStepSize)
        {
            bool linCommsStatusTiming = false;
            bool linCommsStatusScale = false;
            bool linCommsStatusRetimeLsbBoundary = false;
            bool linCommsStatusState = false;
            bool success = false;

            byte readData = 0;

            // work out the MSB
            byte trackerMSB = (byte)(trackStepSize >> MSBBitShift);
            // The byte cast keeps bits 12 to 19 in the MSB. Example: 3299 (0xCE3) splits into 0,
            // 0xCE and 3.
            trackStepSize = trackStepSize - (trackerMSB << MSBBitShift);

            // work out the Middle
            byte trackerMiddle = (byte)(trackStepSize >> MiddleBitShift);

            // work out the LSB
            byte trackerLSB = (byte)(trackStepSize - (trackerMiddle << MiddleBitShift));

            // write the MSB
            linCommsStatusTiming = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.StepSizeMSB, trackerMSB);

            // write the middle
            linCommsStatusScale = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.StepSizeMiddle, trackerMiddle);

            // read the LSB
            linCommsStatusState = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.StepSizeAndBoundryLSB, ref readData);

            // The LSB register is updated only after a good read. A failed read gives false after
            // MSB and middle were already written.
            if (linCommsStatusState == true)
            {
                // Clears the upper nibble and keeps the lower one, which holds the boundary LSB.
                byte boundary = (byte)(readData >> StepSizeLSBBitShift);
                // clear out the LSB
                readData = (byte)(readData - (boundary << StepSizeLSBBitShift));

                // add in the new step size LSB
                readData = (byte)(readData + (trackerLSB << StepSizeLSBBitShift));

                linCommsStatusRetimeLsbBoundary = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.StepSizeAndBoundryLSB, readData);

            }

            success = (linCommsStatusTiming && linCommsStatusScale && linCommsStatusRetimeLsbBoundary);

            return success;
        }

        /// <summary>
        /// This function sets the tracker boundary
        /// </summary>
        /// <param name="memoryArea">The memory area to write (eeprom or fpga ram)</param>
        /// <param name="trackBoundary">Track boundary to set</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        private bool SetTrackerBoundary(MemoryArea memoryArea, int trackBoundary)
        {

            bool linCommsStatusBoundary = false;
            bool linCommsStatusScale = false;
            bool linCommsStatusStepSizeLsb = false;
            bool linCommsStatusState = false;
            bool success = false;

            byte readData = 0;

            // work out the MSB
            byte trackerMSB = (byte)(trackBoundary >> MSBBitShift);
            // Example: 410767 (0x6448F) splits into 0x64, 0x48 and 0xF.
            trackBoundary = trackBoundary - (trackerMSB << MSBBitShift);

            // work out the Middle
            byte trackerMiddle = (byte)(trackBoundary >> MiddleBitShift);

            // work out the LSB
            byte trackerLSB = (byte)(trackBoundary - (trackerMiddle << MiddleBitShift));

            // write the MSB
            linCommsStatusBoundary = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.BoundaryMSB, trackerMSB);

            // write the middle
            linCommsStatusScale = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.BoundaryMiddle, trackerMiddle);

            // read the LSB
            linCommsStatusState = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.StepSizeAndBoundryLSB, ref readData);

            if (linCommsStatusState == true)
            {
                // Keeps the upper nibble (step size LSB) and puts the boundary LSB in the lower
                // one.
                byte stepSize = (byte)(readData >> StepSizeLSBBitShift);
                // set the boundary LSB
                readData = trackerLSB;
                // maintain the step size value
                readData = (byte)(readData + (stepSize << StepSizeLSBBitShift));

                linCommsStatusStepSizeLsb = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.StepSizeAndBoundryLSB, readData);
            }

            success = (linCommsStatusBoundary && linCommsStatusScale && linCommsStatusStepSizeLsb);

            return success;
        }

        /// <summary>
        /// This function sets the tracker initialisation value
        /// </summary>
        /// <param name="memoryArea">The memory area to write (eeprom or fpga ram)</param>
        /// <param name="trackerInitialistion">The tracker initialisation</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        private bool SetTrackerInitialisation(MemoryArea memoryArea, byte trackerInitialistion)
        {
            bool linCommsStatusInit = false;
            bool linCommsStatusState = false;
            bool success = false;
            byte readData = 0;

            // Replaces bits 6 and 7 of GeneralRegisterThree and keeps bits 0 to 5. Example: 0x5A
            // with init 3 becomes 0xDA. Values above 3 overflow the byte.
            linCommsStatusState = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterThree, ref readData);

            if (linCommsStatusState == true)
            {
                // get the msb value
                byte initialstionMSB = (byte)(readData >> TrackerInitialisationBitShift);

                // clear out the msb value
                readData = (byte)(readData - (initialstionMSB << TrackerInitialisationBitShift));

                // set the new msb value
                readData = (byte)(readData + (trackerInitialistion << TrackerInitialisationBitShift));

                // write out the value
                linCommsStatusInit = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterThree, readData);

                // Also false when the read fails.
                success = (linCommsStatusInit && linCommsStatusState);
            }

            return success;
        }

        /// <summary>
        /// This function sets the degree markers and wide reference marker marker values
        /// </summary>
        /// <param name="memoryArea">The memory area to write (eeprom or fpga ram)</param>
        /// <param name="x45DegreeMarker">The 45 degree marker</param>
        /// <param name="wideReferenceMarkMaker">The wide refernce mark marker</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        private bool SetDegreeMarkerAndWideReferenceMarkMaker(MemoryArea memoryArea, short x45DegreeMarker, short wideReferenceMarkMaker)
        {
            bool linCommsStatusScaleFactorLsb = false;
            bool linCommsStatusWideMarkerMarker = false;
            bool linCommsStatusState = false;
            bool linCommsStatusForDegree = false;
            bool success = false;

            byte readData = 0;

            // work out the MSB
            byte x45DegreeMarkerMSB = (byte)(x45DegreeMarker >> X45DegreeMarkerBitShift);
            // The low two bits of the 45 degree marker go to GeneralRegisterThree and the rest to
            // FortyFiveDegreeMarkerMSB. Example: 125 gives 31 and 1.
            byte x45DegreeMarkerSSB = (byte)(x45DegreeMarker - (x45DegreeMarkerMSB << X45DegreeMarkerBitShift));

            byte wideReferenceMarkMakerMSB = (byte)(wideReferenceMarkMaker >> WideReferenceMarkerBitShift);
            // The low bit of the wide marker goes to bit 0. Example: 123 gives 61 and 1.
            byte wideReferenceMarkMakerSSB = (byte)(wideReferenceMarkMaker - (wideReferenceMarkMakerMSB << WideReferenceMarkerBitShift));

            // write the MSB
            linCommsStatusScaleFactorLsb = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.FortyFiveDegreeMarkerMSB, x45DegreeMarkerMSB);

            // write the middle
            linCommsStatusWideMarkerMarker = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.WideReferenceMarkerMarkMSB, wideReferenceMarkMakerMSB);

            // read the LSB
            linCommsStatusState = ReadFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterThree, ref readData);


            // Bits 3 to 7 of GeneralRegisterThree are kept, including the init config in bits 6
            // and 7.
            if (linCommsStatusState == true)
            {
                byte newData = 0;
                // get LSB x45 marker
                byte x45DegreeMarkerLSB = (byte)(readData >> X45DegreeMarkerEndBitShift);

                // Bit 0 takes the wide marker LSB and bits 1 to 2 the 45 degree low bits;
                // X45DegreeMarkerBitShift - 1 is evaluated before the shift, giving a shift of 1.
                // Example: both low parts 1 give 0x03 plus bits 3 to 7.
                newData = wideReferenceMarkMakerSSB;
                // add in ssb
                newData = (byte)(newData + (x45DegreeMarkerSSB << X45DegreeMarkerBitShift - 1));
                // add in lsb
                newData = (byte)(newData + (x45DegreeMarkerLSB << X45DegreeMarkerEndBitShift));

                linCommsStatusForDegree = WriteFPGAEEPROMRegister(memoryArea, FPGAEEPROMRegisterMap.GeneralRegisterThree, newData);

                success = (linCommsStatusForDegree && linCommsStatusWideMarkerMarker && linCommsStatusScaleFactorLsb && linCommsStatusState);
            }

            return success;
        }

        /// <summary>
        /// This function gets the low pass filter cut off
        /// </summary>
        /// <param name="interpolationFactor">The interpolation rate</param>
        /// <param name="retimingRate">The retiming rate</param>
        /// <returns>The filter cut off</returns>
        private byte GetCalcalutedLowPassFilerCutOff(InterpolationFactor interpolationFactor, RetimeRate retimingRate)
        {

            byte lowPassFilterCutOff = UnknownSetting;
            bool speedKnown = false;
            double maxSpeed = 0;

            // Either Unknown input leaves 255.
            speedKnown = (interpolationFactor != InterpolationFactor.Unknown && retimingRate != RetimeRate.Unknown);

            if (speedKnown == true)
            {
                maxSpeed = GetMaximiumSpeed(interpolationFactor, retimingRate);

                // A lower maximum speed picks a higher cut-off code: up to AcidLowPassFilter3
                // gives 3, up to AcidLowPassFilter2 gives 2, up to AcidLowPassFilter1 gives 1, and
                // above that 0. The bands assume those settings ascend.
                if (maxSpeed <= Default.AcidLowPassFilter3)
                {
                    lowPassFilterCutOff = LowPassFilter3;
                }
                else if (maxSpeed > Default.AcidLowPassFilter3 && maxSpeed <= Default.AcidLowPassFilter2)
                {
                    lowPassFilterCutOff = LowPassFilter2;
                }
                else if (maxSpeed > Default.AcidLowPassFilter2 && maxSpeed <= Default.AcidLowPassFilter1)
                {
                    lowPassFilterCutOff = LowPassFilter1;

                }
                else
                {
                    lowPassFilterCutOff = 0; // Off

                }
            }

            return lowPassFilterCutOff;

        }

        /// <summary>
        /// This function gets the maximum speed of the system
        /// </summary>
        /// <param name="interpolationFactor">The interpolation factor</param>
        /// <param name="retimingRate">The retiming rate</param>
        /// <returns>The max speed</returns>
        private double GetMaximiumSpeed(InterpolationFactor interpolationFactor, RetimeRate retimingRate)
        {

            double maxSpeed = 0;
            double retimeValue = 0;

            // RetimeRate.x0 has no case, so retimeValue stays 0.
            switch (retimingRate)
            {
                case RetimeRate.x50:
                    retimeValue = RetimingValue1;
                    break;

                case RetimeRate.x40:
                    retimeValue = RetimingValue2;
                    break;

                case RetimeRate.x25:
                    retimeValue = RetimingValue3;
                    break;

                case RetimeRate.x20:
                    retimeValue = RetimingValue4;
                    break;

                case RetimeRate.x14:
                    retimeValue = RetimingValue5;
                    break;

                case RetimeRate.x12:
                    retimeValue = RetimingValue6;
                    break;

                case RetimeRate.x10:
                    retimeValue = RetimingValue7;
                    break;

                case RetimeRate.x8:
                    retimeValue = RetimingValue8;
                    break;

                case RetimeRate.x6:
                    retimeValue = RetimingValue9;
                    break;

                case RetimeRate.x5:
                    retimeValue = RetimingValue10;
                    break;

                case RetimeRate.x4:
                    retimeValue = RetimingValue11;
                    break;

                case RetimeRate.x3:
                    retimeValue = RetimingValue12;
                    break;

                case RetimeRate.x2:
                    retimeValue = RetimingValue13;
                    break;

                case RetimeRate.x1:
                    retimeValue = RetimingValue14;
                    break;
            }

            // Max-Speed = (Retiming-Value x Scale-Pitch x Safety-Margin) / Interpolation
            maxSpeed = (retimeValue * Default.ScalePitch * Default.SafetyMargin) / (int)interpolationFactor;

            // Example: x50 with factor 1000 gives 0.036 times ScalePitch times SafetyMargin.
            // Factor x0 divides a double by zero, giving infinity or NaN, and both end in the
            // filter-off branch.
            return maxSpeed;
        }

        /// <summary>
        /// This function decodes the error status byte into an error status structure
        /// </summary>
        /// <param name="errorMask">The byte to decode</param>
        /// <param name="errorStatus">The error status structure</param>
        private void DecodeErrorMask(byte errorMask, ref ErrorMask errorStatus)
        {

            //Clear the error status
            errorStatus.QuadratureError = false;
            // Every field is cleared first so a reused struct keeps nothing from before.
            errorStatus.Aoc = false;
            errorStatus.Errors = false;
            errorStatus.HighSignal = false;
            errorStatus.LowSignal = false;
            errorStatus.Overspeed = false;
            errorStatus.ReferenceMarkError = false;

            ////Decode the error mask
            if ((errorMask & ErrorActive) == ErrorActive)
            {
                errorStatus.Errors = true;
            }
            if ((errorMask & QuadraturError) == QuadraturError)
            {
                errorStatus.QuadratureError = true;
            }
            if ((errorMask & AOC) == AOC)
            {
                errorStatus.Aoc = true;
            }
            if ((errorMask & Overspeed) == Overspeed)
            {
                errorStatus.Overspeed = true;
            }
            if ((errorMask & ReferenceMarkError) == ReferenceMarkError)
            {
                errorStatus.ReferenceMarkError = true;
            }
            if ((errorMask & HighSignalError) == HighSignalError)
            {
                errorStatus.HighSignal = true;
            }
            if ((errorMask & LowSignalError) == LowSignalError)
            {
                errorStatus.LowSignal = true;
            }
        }

        #endregion

        #region FPGA and EEPROM Communication

        /// <summary>
        /// This function writes the data to the EEPROM
        /// </summary>
        /// <param name="register">The register to write to</param>
        /// <param name="data">The data to write to the register</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        private bool WriteEEPROMDataRegister(byte register, byte data)
        {
            bool linFramesSuccess = false;
            bool success = false;

            // Payload is the register number, then the value.
            byte[] data_to_write = new byte[2];
            data_to_write[0] = register;
            data_to_write[1] = data;

            byte[] command = CreateWriteLinCommand(WriteEEPROMDataFrameID, data_to_write);

            linFramesSuccess = SendWriteLinFrame(command);

            if (linFramesSuccess == true)
            {
                byte readback = 0;
                bool readbackStatus = false;

                // WriteTime pause before the read back.
                Thread.Sleep(WriteTime);

                readbackStatus = ReadEEPROMDataRegister(register, ref readback);

                // Only a matching read back counts, so a register that reads back differently from
                // what was written always reports false.
                success = (linFramesSuccess && readbackStatus && data == readback);
            }

            return success;

        }

        /// <summary>
        /// This function writes the data to the FPGA
        /// </summary>
        /// <param name="register">The register to write to</param>
        /// <param name="data">The data to write to the register</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        private bool WriteFPGADataRegister(byte register, byte data)
        {
            bool linFramesSuccess = false;
            bool success = false;
            byte[] data_to_write = new byte[2];

            data_to_write[0] = register;
            data_to_write[1] = data;

            byte[] command = CreateWriteLinCommand(WriteFPGADataFrameID, data_to_write);

            linFramesSuccess = SendWriteLinFrame(command);

            if (linFramesSuccess == true)
            {
                byte readback = 0;
                bool readbackStatus = false;

                Thread.Sleep(WriteTime);
                // Reads back from the same register byte used for the write, write offset
                // included.
                readbackStatus = ReadFPGADataRegister(register, ref readback);

                success = (linFramesSuccess && readbackStatus && data == readback);
            }

            return success;
        }

        /// <summary>
        /// This function reads the eeprom data register
        /// </summary>
        /// <param name="eepromRegister">The register to read from</param>
        /// <param name="data">The byte to return the data in</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        private bool ReadEEPROMDataRegister(byte eepromRegister, ref byte data)
        {
            bool success = false;
            byte[] response;
            bool linFunctionState = true;
            int responseCount = 0;

            // A write naming the register, then a three-byte read.
            success = RequestData(ReadEEPROMRegisterFrameID, GetRequestedEEPROMDataFrameID, eepromRegister);

            //  Read the response from the EPD
            response = ReadDataField(out responseCount, out linFunctionState);

            // response[1] echoes the register and response[2] holds the value. data is set even on
            // failure.
            data = response[2];

            // The echo check rejects a response that belongs to another register.
            return (success && !linFunctionState && (response[1] == eepromRegister));
        }

        /// <summary>
        /// This function reads the fpga data register
        /// </summary>
        /// <param name="fpgaRegister">The register to read from</param>
        /// <param name="data">The byte to return the data in</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        private bool ReadFPGADataRegister(byte fpgaRegister, ref byte data)
        {
            bool success = false;
            byte[] response;
            bool linFunctionState = true;
            int responseCount = 0;

            success = RequestData(ReadFPGARegisterFrameID, GetRequestedFPGADataFrameID, fpgaRegister);

            //  Read the response from the EPD
            response = ReadDataField(out responseCount, out linFunctionState);

            data = response[2];

            return (success && !linFunctionState && (response[1] == fpgaRegister));
        }

        /// <summary>
        /// This function requests data from the EPD
        /// </summary>
        /// <param name="requestDataFrameID">Frame Id to request the data through</param>
        /// <param name="getRequestedDataFrameID">Frame Id that will contain the requested data</param>
        /// <param name="registerToRead">Register on the EPD to read</param>
        /// <returns>Returns false on Lin Comms failure, true if communication was successful</returns>
        private bool RequestData(byte requestDataFrameID, byte getRequestedDataFrameID, byte registerToRead)
        {
            bool success = false;
            bool linFramesSuccess = false;
            // The read frame is still sent if this request write failed.
            byte[] command = CreateWriteLinCommand(requestDataFrameID, registerToRead);
            linFramesSuccess = SendWriteLinFrame(command);

            command = CreateReadLinCommand(getRequestedDataFrameID, (byte)LinDataFieldLength.ThreeByte);
            success = SendReadLinFrame(command);

            return (linFramesSuccess != false && success);
        }
        #endregion

        #region FPGA-EEPROM Register Communication

        /// <summary>
        /// This function reads the FPGA-EEPROM register
        /// </summary>
        /// <param name="memoryArea">The memory area to read (FPGA or EEPROM)</param>
        /// <param name="register">The register to read from</param>
        /// <param name="data">The byte to return the data in</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        protected bool ReadFPGAEEPROMRegister(MemoryArea memoryArea, FPGAEEPROMRegisterMap register, ref byte data)
        {

            bool linCommsStatusRead = false;

            // EEPROM registers are addressed by their number as it is.
            if (memoryArea == MemoryArea.EEPROM)
            {
                // EEPROM Memory Area
                linCommsStatusRead = ReadEEPROMDataRegister((byte)register, ref data);
            }
            else
            {
                // FPGA Memory Area
                byte readRegister = (byte)((byte)register * FPGARegisterMultiplier);
                // FPGA reads use twice the register number, so StepSizeAndBoundryLSB (0x0B)
                // becomes 0x16.
                linCommsStatusRead = ReadFPGADataRegister(readRegister, ref data);
            }

            return linCommsStatusRead;
        }

        /// <summary>
        /// This function writes the FPGA-EEPROM register
        /// </summary>
        /// <param name="memoryArea">The memory area to write (FPGA or EEPROM)</param>
        /// <param name="register">The register to write to</param>
        /// <param name="data">The data to write</param>
        /// <returns>Returns false on Lin Comms failure, true if successful</returns>
        protected bool WriteFPGAEEPROMRegister(MemoryArea memoryArea, FPGAEEPROMRegisterMap register, byte data)
        {

            bool linCommsStatusWrite = false;

            if (memoryArea == MemoryArea.EEPROM)
            {
                // EEPROM Memory Area
                linCommsStatusWrite = WriteEEPROMDataRegister((byte)register, data);
            }
            else
            {
                // FPGA Memory Area
                byte writeRegister = (byte)(((byte)register * FPGARegisterMultiplier) + FPGAWriteOffset);
                // FPGA writes use twice the number plus 128, so 0x0B becomes 0x96.
                linCommsStatusWrite = WriteFPGADataRegister(writeRegister, data);
            }

            return linCommsStatusWrite;
        }

        #endregion

    }
}
