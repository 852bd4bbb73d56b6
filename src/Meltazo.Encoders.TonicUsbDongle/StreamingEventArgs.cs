/*
 * Holds the event payloads of the streaming path: StreamManager wraps each frame its monitor
 * thread reads in a NewStreamingData, and the stream decoders report each decoded reading as a
 * StreamDataValue pairing a StreamData kind with an integer.
 */
using System;
using Meltazo.Encoders.Swift;

namespace Meltazo.Encoders.UsbDongle
{
    // Streaming (asynchronous) data values.
    public enum StreamData
    {
        None,
        CordicAngle,
        CordicRadius,
        Counter,
        RefMarkFlag,
        VXADCvalue,
        StartRefMarkPhase,
        RefMarkWidth,
        ErrorStatus,
        PositionCounter,
        LimitFlags,
        PowerSupply,
        EndRefMarkPhase,
    }

    public class StreamDataValue : EventArgs
    {
        private StreamData valueType;
        private int reading;

        public StreamDataValue(StreamData inputType, int inputValue)
        {
            valueType = inputType;
            reading = inputValue;
        }

        public StreamData StreamValueType
        {
            get { return valueType; }
            set { valueType = value; }
        }

        public int Value
        {
            get { return reading; }
            set { reading = value; }
        }        
    }

    public class NewStreamingData : EventArgs
    {
        private const int MaxByteLength = 10;
        private Byte[] data = new Byte[MaxByteLength];

        /// <summary>
        /// Copies exactly ten bytes, so the received array must hold at least ten.
        /// </summary>
        public NewStreamingData(byte[] recievedData)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = recievedData[i];
            }
        }

        /// <summary>
        /// Always 10, the buffer size, not the received frame length.
        /// </summary>
        public int Length
        {
            get { return data.Length; }
        }

        public Byte this[int index]
        {
            get { return (data[index]); }
        }
    }
}
