using Meltazo.Encoders.ProtocolManager;

namespace Meltazo.Encoders.Swift
{
    /// <summary>
    /// Class to handle the encoded LIN data frame
    /// </summary>
    public class TonicReadhead :HandleLinFrames
    {

        #region Private Parameters
        //Timings
        private const int AllowStartSwiftTime = 1000;
        private const int AllowTimeToWriteSerialNumber = 500;

        //shift values, these are used to shift the correct position for valid bits in the correct registers
        private const byte CapacitorBitShift = 2;
        private const byte GainBitShift = 4;
        private const byte AboveGainBitShift = 6;
        private const byte SpeedThresholdBitShift = 4;
        private const byte AboveSpeedThresholdBitShift = 6;
        private const byte AboveClocksDivision = 2;

        //Time it takes to read/write commands
        private const int AToDCalculationTime = 100;
        private const int WriteTime = 200;

        //To enable trigger
        private const byte TriggerEnabled = 0x80;

        //LIN frame ids for Tonic
        protected const byte EchoTonicCmdFrameID= 0x2B;
        /// <summary>
        /// Frame IDs and command codes share one byte range, running from 0x00 to 0x1B with each
        /// value used once. The write methods below send 0x00, 0x01 and 0x06.
        /// </summary>
        private const byte CalibrationFrameID= 0x00;
        private const byte AGCStatusFrameID = 0x01;
        private const byte UpdateStoredDataCommand = 0x02;
        private const byte RequestDataCommand = 0x03;
        private const byte RequestTriggerDataCommand = 0x04;
        private const byte SetDeviceData = 0x05;
        private const byte SelectVxSignalFrameID = 0x06;
        private const byte PerformAToDConversionCommand = 0x07;
        private const byte GetADCValueComamnd = 0x08;
        private const byte GetLastCommand = 0x09;
        private const byte GetRequestedDataCommand = 0x0A;
        private const byte GetRequestedTriggerDataCommand = 0x0B;
        private const byte GetPICSoftwareVersionCommand = 0x0C;
        private const byte GetReadheadTypeCommand = 0x0D;
        private const byte GetCalibrationStatusCommand = 0x0E;
        private const byte MeltazoTestModeCommand = 0x0F;
        private const byte SSSTestMode = 0x10;
        private const byte SetConfigRegisterCommand = 0x11;
        private const byte SetServoDACCommand = 0x12;
        private const byte SetFactoryDefaultsCommand = 0x13;
        private const byte SetMSDSerialNumberCommand = 0x14;
        private const byte GetMSDSerialNumberCommand = 0x15;
        private const byte SetAOCandAGCParametersCommand = 0x16 ;
        private const byte RequestConfigurationRegisterCommand = 0x17;
        private const byte GetRequestConfigurationRegisterCommand = 0x18;
        private const byte GetAOCandAGCParametersCommand = 0x19;
        private const byte SetEPDSerialNumberCommand = 0x1A;
        private const byte GetEPDSerialNumberCommand = 0x1B;













        #endregion

        #region Public variables
        #endregion

        #region Private variables
       
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lin"></param>
        public TonicReadhead(ref LinBus lin):base(ref lin)
        {
        }
        #endregion

        #region Public Command Methods

        #region Write Commands

        /// <summary>
        /// Call to select the VX signal 
        /// </summary>
        /// <param name="vxSig"> vxsignal enum to select</param>
        /// <returns>true if successful</returns>
        public bool SwitchVXoutput(VxSignal vxSig)
        {
            byte[] linFrame;
            bool success=false;

            // The enum value is cast to a byte and carried as the frame's only data byte, so every
            // VxSignal value must lie within 0 to 255.
            linFrame =CreateWriteLinCommand(SelectVxSignalFrameID,(byte) vxSig);

            // The send result is returned unchanged, and the false assigned above is always
            // overwritten. A failed write is therefore reported only through SendWriteLinFrame's
            // own return value.
            success=SendWriteLinFrame(linFrame);
            return success;
        }

        /// <summary>
        /// Toggles the AGC state.
        /// </summary>
        /// <param name="agc"></param>
        /// <returns>true if successful</returns>
        public bool ToggleAGCState(AGCState agc)
        {
            byte[] linFrame;
            bool success = false;

            // This uses the same one-byte layout as SwitchVXoutput, sent under frame ID 0x01, so
            // AGCState values must also fit in a byte.
            linFrame = CreateWriteLinCommand(AGCStatusFrameID, (byte)agc);

            success = SendWriteLinFrame(linFrame);

            return success;
        }

        /// <summary>
        /// Starts the calibration routine.
        /// </summary>
        /// <param name="settings">Commission mode or Setup mode</param>
        /// <returns>true if successful</returns>
        public bool CalbrationCommand(TonicCalibrationSettings settings)
        {
            byte[] linFrame;
            bool success = false;

            // The settings value becomes the single data byte of frame 0x00. The true returned
            // here comes only from SendWriteLinFrame, since nothing is read back to confirm that
            // calibration ran or finished.
            linFrame = CreateWriteLinCommand(CalibrationFrameID, (byte)settings);

            success = SendWriteLinFrame(linFrame);

            return success;
        }

       
        #endregion
        #endregion
        
    }
}
