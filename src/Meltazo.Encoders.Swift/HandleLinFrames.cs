using System;
using System.Linq;
using Meltazo.Encoders.ProtocolManager;

namespace Meltazo.Encoders.Swift
{
    /// <summary>
    /// Class to handle LIN frame creation and sending
    /// </summary>
    public class HandleLinFrames
    {
      
        #region Private Parameters

        //bit Masks
        private const byte BitZero = 0x01;
        private const byte BitOne = 0x02;
        private const byte BitTwo = 0x04;
        private const byte BitThree = 0x08;
        private const byte BitFour = 0x10;
        private const byte BitFive = 0x20;
        private const byte BitSix = 0x40;
        private const byte BitSeven = 0x80;
        #endregion


        #region Public variables

        #endregion

        #region Private variables
        /// <summary>
        /// Every frame goes through this shared LinBus. ref only passes the reference in.
        /// </summary>
        private LinBus linBusComs;
        #endregion

        #region Constructors
        /// <summary>
        /// LIN encapsulated read encode, will add the correct parity bits and checksums
        /// </summary>
        /// <param name="lin">reference of the LIN datalink</param>
        public HandleLinFrames(ref LinBus lin)
        {
            linBusComs = lin;
        }
        #endregion

        #region Public Command Methods

        #region Command/Response

        /// <summary>
        /// Reads an encoder over LIN protocol. The command items will be used to populate the lin 
        /// frame, the correct parity bits and checksum will be added before sending the frame.
        /// </summary>
        /// <param name="frameID">The frameID used to read the slave (un-encoded needed)</param>
        /// <param name="noBytesToReceive">number of bytes expected to receive back from slave</param>
        /// <returns>LIN encapsulated read frame</returns>
        public byte[] CreateReadLinCommand(byte frameID, byte noBytesToReceive)
        {
            // A read frame is just the protected ID and the number of bytes expected back, with no
            // checksum. Example: ID 36 (0x24) with 3 gives 64 03.
            byte[] linFrame = new byte[2];
            Byte i = 0;
            linFrame[i++] = AddParityBits(frameID);
            linFrame[i++] = noBytesToReceive;

            return (linFrame);
        }

        /// <summary>
        /// Reads the data field, if data is exists. 
        /// If unsuccessful the error flag will be set
        /// </summary>
        /// <returns></returns>
        public byte[] ReadDataField(out int receivedDataLength, out bool frameError)
        {
            // frameError true means the response failed, so callers treat false as success.
            byte[] responseData;

            //Pass call onto linBus manager            
            responseData = linBusComs.ReadDataField(out receivedDataLength, out frameError);

            return (responseData);

        }

        /// <summary>
        /// Sends a LIN command as a read
        /// Use after creating lin frame with CreateReadLinCommand
        /// </summary>
        /// <param name="linFrame">to be sent out on the LIN bus</param>
        /// <returns>true if success</returns>
        public bool SendReadLinFrame(byte[] linFrame)
        {

            bool success = false;

            success = linBusComs.SendReadLinFrame(linFrame);

            return success;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Adds the parity bits to the frame id, so it can be sent as the first 
        /// byte of a LIN frame
        /// </summary>
        /// <param name="frameID"></param>
        /// <returns></returns>
        private byte AddParityBits(byte frameID)
        {
            // Parity goes into bits 6 and 7 by addition, so frameID is expected below 0x40; higher
            // bits would carry.
            byte encodedFrameID = frameID;

            // LIN protected identifier: P0 = ID0^ID1^ID2^ID4 and P1 = NOT(ID1^ID3^ID4^ID5).
            // Example: 0x24 gives P0 1 and P1 0, so 0x64.
            bool p0Calculated = (((frameID & BitZero) == BitZero)
                        ^ ((frameID & BitOne) == BitOne)
                        ^ ((frameID & BitTwo) == BitTwo)
                        ^ ((frameID & BitFour) == BitFour));

            bool p1Calculated = !(((frameID & BitOne) == BitOne)
                          ^ ((frameID & BitThree) == BitThree)
                          ^ ((frameID & BitFour) == BitFour)
                          ^ ((frameID & BitFive) == BitFive));

            if (p0Calculated == true)
            {
                //Set the bit
                encodedFrameID += BitSix;
            }

            if (p1Calculated == true)
            {
                //Set the bit
                encodedFrameID += BitSeven;
            }

            return encodedFrameID;
        }

      #endregion

        #region Write methods
        /// <summary>
        /// Sends a LIN command as a write
        /// </summary>
        /// <param name="linFrame">lin frame to send</param>
        /// <returns>returns true if successful</returns>
        protected virtual bool SendWriteLinFrame(byte[] linFrame)
        {
            bool success = false;

            success = linBusComs.SendWriteLinFrame(linFrame);

            return success;
        }
       
       
        /// <summary>
        /// Constructs an LIN frame form a frame ID and a LIN data
        /// </summary>
        /// <param name="frameID"></param>
        /// <param name="data"></param>
        /// <returns>lin frame to be written</returns>
        protected virtual byte[] CreateWriteLinCommand(byte frameID, byte[] data)
        {
            //The data field +frame id + checksum            
            byte[] linFrame = new byte[data.Length + 2];

            // Frame is protected ID, data, checksum. Empty data gives a two-byte frame.
            int i = 0;
            //Add the parity bits to the frame ID
            byte framedID_encoded = AddParityBits(frameID);
            // The checksum starts from the protected ID, as the LIN 2.0 enhanced checksum does.
            int checkSum = framedID_encoded;
            linFrame[i++] = framedID_encoded;

            //Populate the LIN frame
            foreach (byte d in data)
            {
                //Add the calibration settings
                linFrame[i++] = d;
                checkSum += d;
                //LIN 2.0 sums with carry: a carry out of the byte is added back in
                if (checkSum > 0xFF)
                {
                    // Example: 0xF0 + 0x20 = 0x110 becomes 0x11.
                    checkSum -= 0xFF;
                }
            }

            //For LIN 2.0 checksums invert and add
            checkSum = ~checkSum;
            //The check sum is a byte max value (0xff), 
            //the carry is already added back, so keep the low byte of the inverted sum

            //Add the checkSum byte to the lin frame
            linFrame[i++] = (byte)checkSum;
            // Example: ID 0x64 with data 01 sums to 0x65, whose inverted low byte is 0x9A, so the
            // frame is 64 01 9A.
            return (linFrame);
        }

        /// <summary>
        /// Single byte command, calls full CreateWriteLinCommand.
        /// </summary>
        /// <param name="frameID"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual byte[] CreateWriteLinCommand(byte frameID, byte data)
        {
            byte[] linFrame;
            // Wraps the byte so single-byte commands get the same ID, parity and checksum
            // handling.
            byte[] dataBytes = new byte[1] { data };

            linFrame = CreateWriteLinCommand (frameID, dataBytes);
            
            return linFrame;
        }
        #endregion
        #endregion


    }
}
