using System.Linq;
using Meltazo.Encoders.ProtocolManager;

namespace Meltazo.Encoders.UsbDongle
{
    /// <summary>
    /// Wraps commands in Stream frames for the dongle and reads its one-byte error reply.
    /// </summary>
    public class StreamLoader
    {
        private SerialComs serialComs;

         /// <summary>
        /// Default constructor.
        /// </summary>
        public StreamLoader(ref SerialComs Serial)
        {
            serialComs = Serial;
        }

        /// <summary>
        /// Method to load streaming commands and check the response.
        /// </summary>
        /// <param name="data">Streaming command bytes</param>
        /// <returns>true if success, false if not</returns>
        public bool LoadStreamingCommand(byte[] data)
        {
            // The reply is read even after a failed send. Transport, send and dongle error code
            // must all pass.
            StreamErrors Errorflag = StreamErrors.NoError;

            //create command, and send
            bool success = SendStreamingFrame(StreamOperation.Load, data);

            //get the success flag.
            bool responseRead = ReadErrorResponse(ref Errorflag);

            //if we had a stream write issue return false
            return (success && (responseRead != false && Errorflag == StreamErrors.NoError));
        }

        // Sends a streaming frame to the USB dongle.
        public bool SendStreamingFrame(StreamOperation instruction, byte[] data)
        {
            //delcaring variables
            int length = 0;
            byte[] command;
            byte index = 0;
            byte buffer;
            int i;

            // Create command.
            if (data != null)
            {
                //find only the number of command bytes sent
                length = data.Length + 1;
            }
            else
            {
                //if no command bytes, only send the command.
                length = 2;
            }

            // The frame is the Stream byte, then data[0] merged with the operation, then
            // data[1..]. So it is data.Length + 1 bytes, or 2 with null data.
            command = new byte[length];

            //shifting instructions.
            buffer = (byte)((int)instruction << 4);

            //loading commands
            command[index++] = (byte)SerialFrameCommand.Stream;

            //load command if not null
            if (data != null)
            {
                // The operation is in the high nibble and data[0] is ORed into the low nibble, so
                // data[0] must fit in 4 bits to leave the operation intact.
                command[index++] = (byte)(buffer | data[0]);
                for (i = 1; i < data.Length; i++)
                {
                    command[index++] = data[i];
                }
            }
            else
            {
                command[index++] = buffer;
            }

            bool success = serialComs.WriteFrame(command);
            return success;
        }

        
        /* ReadErrorResponse method sets the passed in paramter with the 
        * error code from the dongle see StreamErrors. If there 
        * was an error reading the data then the returned value 
        * (success) is false, else it returns true.
        */

        public bool ReadErrorResponse(ref StreamErrors Errorflag)
        {
            byte[] retData;

            bool outRetCheckSumPass = false;
            int outRetDataFieldCount = 0;
            bool outRetTimerTimeout = true;

            retData = serialComs.ReadDataField(out outRetDataFieldCount, out outRetCheckSumPass, out outRetTimerTimeout);

            // Only a one-byte data field is taken as an error code. Otherwise Errorflag keeps the
            // caller's value.
            if (outRetDataFieldCount == 1)
            {
                Errorflag = (StreamErrors)retData[outRetDataFieldCount - 1];
            }

            // Reports the transport only. The caller checks the error code.
            return (outRetCheckSumPass && !outRetTimerTimeout);
        }
    }
}
