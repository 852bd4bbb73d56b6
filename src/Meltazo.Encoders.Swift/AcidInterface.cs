/*
 * Adds EEPROM security-flag access, VX ADC voltage reads and Tonic calibration/AGC line toggling
 * on top of the LIN framing helpers in the Interfaces base class. Each public method builds a
 * frame with CreateReadLinCommand or CreateWriteLinCommand, sends it, and returns whether the
 * exchange succeeded. Toggling the AGC line also starts a background thread that waits five
 * seconds and then raises AcidBusyFinished, using acidBusyWith_AGCorCal as the shared busy flag.
 */
using System;
using System.Threading;

namespace Meltazo.Encoders.Swift
{
    public class AcidInterface : Interfaces
    {

        public AcidInterface(ref Meltazo.Encoders.ProtocolManager.LinBus lin)
            : base(ref lin)
        {

        }

        #region events...
        public delegate void AcidBusyHandler(object sender, EventArgs e);
        public event AcidBusyHandler AcidBusyFinished;
        #endregion

        #region variables...
        private Thread portMonitorThread;
        /// <summary>
        /// Set true when an AGC toggle starts, and cleared by the wait thread just before it raises
        /// AcidBusyFinished.
        /// </summary>
        private bool acidBusyWith_AGCorCal = false;        
        #endregion

        #region public methods...

        public bool GetEEPROMSecurityFlag(ref EepromSecurityFlag securityFlag)
        {
            bool commsOK = false;

            byte flagValue = 0;
            securityFlag = EepromSecurityFlag.Locked;

            commsOK = ReadFPGAEEPROMRegister(MemoryArea.EEPROM, FPGAEEPROMRegisterMap.SecurityFlag, ref flagValue);

            // Masking bit 0 keeps the cast within Locked (0) and Unlocked (1). If the read leaves
            // flagValue at its initial 0, the result is Locked.
            securityFlag = (EepromSecurityFlag)(flagValue & 0x01);

            return commsOK;
        }

        public bool ReadVXADC(ref double vxVoltage)
        {
            byte[] lincommand, reply;
            bool commsOK = false;
            bool errorResponse = true;
            int responseCount = 0;

            //Send request for V1 ADC
            lincommand = CreateReadLinCommand(ReadVXInputFrameID, (byte)LinDataFieldLength.ThreeByte);
            commsOK = SendReadLinFrame(lincommand);

            //Get response
            reply = ReadDataField(out responseCount, out errorResponse);            
            
            //V1ADC is 10bits. 2 bits are stored where the RM LED bits were, and 8 bits are stored where the old offset bits were
            int MSB = (reply[1] & 0x03) << 8;
            int LSB = reply[2];
            int ADCval = MSB | LSB;

            vxVoltage = 0;
            // Example: reply[1] = 0x02 and reply[2] = 0x10 give 0x200 | 0x10 = 528, and 528 ×
            // 0.003079179 ≈ 1.626. The 10-bit maximum of 1023 gives about 3.150.
            vxVoltage = 0.003079179f * ADCval;

            return commsOK && !errorResponse;
        }

        public bool SetEEPROMSecurityFlag(EepromSecurityFlag securityFlag)
        {
            bool commsOK = false;
            byte[] lincommand = CreateWriteLinCommand(SetEEPROMSecurityFlagFrameID,(byte)securityFlag);

            commsOK =  SendWriteLinFrame(lincommand);

            return commsOK;
        }

        public bool ToggleTonicCal_AGC(TonicCal_AGC command)
        {
			byte[] lincommand;
			bool commsOK = false;            

            lincommand = CreateWriteLinCommand(ToggleTonicCal_AGCFrameID, (byte)command);
            commsOK = SendWriteLinFrame(lincommand);

            // Only the AGC toggle starts the wait thread; a Cal toggle returns without ever
            // raising AcidBusyFinished.
            if (command == TonicCal_AGC.ToggleAGCLine)
            {
                acidBusyWith_AGCorCal = true;
                portMonitorThread = new Thread(new ThreadStart(WaitForTonicCal_AGC_ToComplete));
                portMonitorThread.IsBackground = true;
                portMonitorThread.Start();
            }           
            
            return commsOK;
        }			

		#endregion

        #region private methods...

        private void WaitForTonicCal_AGC_ToComplete()
        {
            // The loop body clears the flag, so each thread runs it once: a single five-second
            // wait followed by one event.
            while (acidBusyWith_AGCorCal == true)
            {
                System.Threading.Thread.Sleep(5000);
                acidBusyWith_AGCorCal = false;
                // The handler is copied to a local before the null check, so a subscriber that
                // removes itself between the check and the call cannot cause a null invocation.
                // The event fires on this background thread, so UI subscribers must marshal back
                // themselves.
                AcidBusyHandler handler = AcidBusyFinished;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }
		#endregion
    }
}
