using Meltazo.Encoders.ProtocolManager;
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace Meltazo.Encoders.UsbDongle
{
    public partial class StreamManager
    {
        public delegate void NewDataReceivedHandler(object sender, NewStreamingData e);
        public event NewDataReceivedHandler NewDataReceived; // Event to enable auto recieve of data 

        public delegate void ComsErrorHandler( object sender, EventArgs e );
        public event ComsErrorHandler ComsErrorOccurred;

        private const int WaitToStopStreaming = 200;

        // Nibble bit masks used for bit shifting.
        private const byte HighNibbleMask = 0xF0;
        private const byte LowNibbleMask = 0x0F;
        private const int ShiftNibble = 4;
        private const int ShiftByte = 8;

        private SerialComs serialComs;
        private StreamLoader streamLoader;
        private StreamDongle streamDongle;        
        private StreamInterface streamInterface;
        /// <summary>
        /// volatile because both the calling thread and the monitor thread read and write these
        /// flags.
        /// </summary>
        private volatile bool closeMonitorThread;        
        private Thread portMonitorThread;
        private volatile bool isThreadRunning;
        private int commsErrorCount;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public StreamManager( ref SerialComs serial, ref LinBus linBus )
        {
            closeMonitorThread = true;

            isThreadRunning = false;

            commsErrorCount = 0;

            serialComs = serial;
            streamLoader = new StreamLoader(ref serialComs);
            streamDongle = new StreamDongle(ref serialComs, ref streamLoader);
            streamInterface = new StreamInterface(ref linBus, ref streamLoader);
        }

        public StreamDongle StreamDongle
        {
            get { return streamDongle; }
            set { streamDongle = value; }
        }

        public StreamInterface StreamInterface
        {
            get { return streamInterface; }
            set { streamInterface = value; }
        }

        
        public bool StartStreamingData()
        {
            bool success = false;

            // Routes frames from the monitor thread to the decoders. Each call adds another
            // subscription, so every Start needs a matching Stop.
            NewDataReceived += StreamingNewDataReceived;

            // Create monitoring thread.
            closeMonitorThread = false;

            commsErrorCount = 0;

            isThreadRunning = true;
            // The reader thread is running before Start is sent, so frames are read as soon as the
            // dongle streams.
            portMonitorThread = new Thread(MonitorIncomingStreamingData);
            portMonitorThread.IsBackground = true;
            portMonitorThread.Start();

            // Start the streaming data (Data field set to null as there is no streaming data value field when starting)
            success = streamLoader.SendStreamingFrame(StreamOperation.Start, null);

            return success;
        }


        public bool StopStreamingData()
        {
            // Stop the streaming data monitoring thread.
            closeMonitorThread = true;
            bool success = false;

            // Wait untill thread closes.
            while (isThreadRunning == true)
            {
            }

            // Unhooked only after the thread has finished, so no frame is decoded from here on.
            NewDataReceived -= StreamingNewDataReceived;

            // Stop sending the data.
            success = streamLoader.SendStreamingFrame(StreamOperation.Stop, null);

            // Give the device a chance to stop streaming. 
            Thread.Sleep(WaitToStopStreaming);

            //clear out input buffer in the device - in case of current / remaining streaming commands.
            serialComs.serialPort.DiscardInBuffer();

            // Frames the dongle sent before it stopped are thrown away, so they are not read as
            // replies to later commands.
            return success;
        }
        

        public bool ClearStreamingCommands()
        {
            StreamErrors error = StreamErrors.NoError;
            bool responseRead = false;

            // When the send fails no reply is read and the result is false.
            bool success = streamLoader.SendStreamingFrame(StreamOperation.Reset, null);
            
            if (success == true)
            {
                responseRead = streamLoader.ReadErrorResponse(ref error);
            }

            return (responseRead == true) && (error == StreamErrors.NoError);
        }

        // Reads the streaming data returned from the USB dongle.
        private byte[] ReadStreamingData(out int receivedDataLength, out bool noComsError)
        {
            byte[] retData;

            //Defaults
            bool outRetTimerTimeout = true;
            bool outRetCheckSumPass = false;
            bool noError = true;

            // Read the data back from the encoder head.
            retData = serialComs.ReadDataField(out receivedDataLength, out outRetCheckSumPass, out outRetTimerTimeout);

            /* Line stats (pin2) and Lin error flags are part of the data field, the analysis of these are done in code*/
            retData[0] = (byte)(retData[0] & LowNibbleMask);
            // For LIN data, the top two bits of data[1] are masked off. A nonzero last byte marks
            // the frame as failed.
            if (retData[0] == (byte)SerialFrameCommand.RequestLinData)
            {
                retData[1] = (byte)(retData[1] & 0x3F);
                if (retData[receivedDataLength - 1] != 0)
                {
                    noError = false;
                }
            }

            // The the read failed flag.
            noComsError = (outRetCheckSumPass && !outRetTimerTimeout) ? noError : false;

            return retData;
        }

        // Monitors the incomming serial port streaming data.
        private void MonitorIncomingStreamingData()
        {
            // Need at lease one 6 byte packet ('Restart', RM width, crordic angle and error, USB ERror flag, CheckSum)
            // 'Restart', RM width, crordic angle and error. USB ERror flag and LIN flags, CheckSum
            while (closeMonitorThread == false)
            {
                int receivedDataLength = 0;
                bool noComsError = false;
                byte[] data = ReadStreamingData(out receivedDataLength, out noComsError);


                // With no subscriber, frames are read and discarded and failures are not counted.
                if (NewDataReceived != null)
                {
                    if (noComsError)
                    {
                        NewDataReceived(this, new NewStreamingData(data));
                        commsErrorCount = 0;
                    }
                    else
                    {
                        commsErrorCount++;

                        // Five failed reads in a row end the thread and raise ComsErrorOccurred
                        // once. One good frame resets the count.
                        if (commsErrorCount == 5)
                        {
                            this.isThreadRunning = false;
                            this.closeMonitorThread = true;

                            if (ComsErrorOccurred != null)
                            {
                                ComsErrorOccurred(this, EventArgs.Empty);
                            }
                        }
                    }
                }
            }

            this.isThreadRunning = false;
        }

        private void StreamingNewDataReceived(object sender, NewStreamingData e)
        {
            if (this.NewDataReceived != null)
            {
                //create new array, for each frame
                byte[] data = new byte[e.Length];

                if (e[0] == (byte)SerialFrameCommand.RequestLinData)
                {
                    // Drops the leading RequestLinData byte so the interface decoder sees the LIN
                    // frame ID at [0]. The last element stays 0.
                    for (int i = 0; i < data.Length - 1; i++)
                    {
                        data[i] = e[i + 1];
                    }
                    streamInterface.DecodeStreamData(data);
                }
                else
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Dongle frames are copied whole, so data[0] is the command.
                        data[i] = e[i];
                    }
                    streamDongle.DecodeStreamData(data);
                }                
            }
        }
    }
}
