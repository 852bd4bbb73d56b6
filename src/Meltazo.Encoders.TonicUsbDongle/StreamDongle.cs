using Meltazo.Encoders.ProtocolManager;
using Meltazo.Encoders.Swift;
using System.IO.Ports;

namespace Meltazo.Encoders.UsbDongle
{
    /// <summary>
    /// Defines the specific device interface commands sent to the USB dongle,
    /// </summary>
    public class StreamDongle
    {
        public delegate void StreamDataUpdateHandler(object sender, StreamDataValue StreamData);
        public event StreamDataUpdateHandler UpdataUIStreaming;

        private const byte HighNibbleMask = 0xF0;
        private const byte LowNibbleMask = 0x0F;
        private const int ShiftNibble = 4;
        private const int ShiftByte = 8;

        private SerialComs serialComs;
        private StreamLoader streamLoader;

        /// <summary>
        /// Default constructor.
        /// </summary>        
        public StreamDongle(ref SerialComs serial, ref StreamLoader loader)
        {
            serialComs = serial;
            streamLoader = loader;
        }

        /// <summary>
        /// Sets the dongle up to stream reference mark error flag.
        /// </summary>
        /// <returns>true if success, false if not</returns>
        public bool LoadReadRefMarkFlagforStreaming()
        {
            byte[] command;
            bool success = false;

            //command string
            command = new byte[]
            {
                (byte)(SerialFrameCommand.ReadRefMarkFlag)            
            };

            // The loader sends the command and then reads the dongle's error reply, so true needs
            // both to pass.
            success = streamLoader.LoadStreamingCommand(command);
            return success;
        }

        /// <summary>
        /// Sets the dongle up to stream limit flags.
        /// </summary>
        /// <returns>true if success, false if not</returns>
        public bool LoadReadLimitFlagsforStreaming()
        {
            byte[] command;
            bool success = false;

            //command string
            command = new byte[]
            {
                (byte)(SerialFrameCommand.ReadLimitFlags)            
            };

            success = streamLoader.LoadStreamingCommand(command);
            return success;
        }

        /// <summary>
        /// Sets the dongle up to stream system input voltage (speed).
        /// </summary>
        /// <returns>true if success, false if not</returns>
        public bool LoadReadSupplyVoltageforStreaming()
        {
            byte[] command;
            bool success = false;

            //command string
            command = new byte[]
            {
                (byte)(SerialFrameCommand.ReadPowerSupplyVoltage)            
            };

            success = streamLoader.LoadStreamingCommand(command);
            return success;
        }

        /// <summary>
        /// Decode the streaming data sent by the USB dongle. 
        /// </summary>
        /// <param name="data">Newly recieved streaming data</param> 
        public void DecodeStreamData(byte[] data)
        {
            // With no subscriber nothing is decoded, so frames arriving while no handler is
            // attached are dropped.
            if (UpdataUIStreaming != null)
            {
                // data[0] is the command that produced the frame. Commands not listed here are
                // ignored.
                switch ((SerialFrameCommand)data[0])
                {
                    case SerialFrameCommand.ReadRefMarkFlag:
                        {
                            UpdataUIStreaming(this, new StreamDataValue(StreamData.RefMarkFlag, data[1]));
                            break;
                        }
                    case SerialFrameCommand.ReadLimitFlags:
                        {
                            UpdataUIStreaming(this, new StreamDataValue(StreamData.LimitFlags, data[1]));
                            break;
                        }
                    case SerialFrameCommand.ReadPowerSupplyVoltage:
                        {
                            int tmp = 0;
                            tmp = data[1];
                            // Voltage arrives low byte first: data[1] is bits 0-7 and data[2] is
                            // bits 8-15. E.g. 0x34, 0x12 gives 0x1234 = 4660.
                            tmp = data[2] << ShiftByte | tmp;
                            UpdataUIStreaming(this, new StreamDataValue(StreamData.PowerSupply, tmp));
                            break;
                        }
                }
            }
        }

    }

}
