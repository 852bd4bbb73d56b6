// Stand-in for the Meltazo USB dongle (a device this machine lacks), not part of the libraries:
// it serves the dongle's side of the framed serial protocol on a pseudo-terminal, bridges LIN frames
// to the readhead stand-in and streams the commands loaded into it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DongleStandIn
{
    /// <summary>
    /// The dongle: its own state, the readhead behind it and the stream commands loaded.
    /// </summary>
    public sealed class Dongle : IDisposable
    {
        // Frame bytes.
        private const byte Stx = 0x55;
        private const byte Etx = 0x04;
        private const byte Dle = 0x05;

        // First data byte of a frame.
        private const byte WriteLin = 0x01;
        private const byte ReadLin = 0x02;
        private const byte ReadRefMarkFlag = 0x05;
        private const byte ReadLimitFlags = 0x06;
        private const byte ReadSupplyVoltage = 0x07;
        private const byte SetLed = 0xFB;
        private const byte Stream = 0xFC;
        private const byte ReadVariant = 0xFE;
        private const byte ReadPicVersion = 0xFF;

        // Stream operations (high nibble of the byte after Stream) and the answer to them.
        private const int StreamLoad = 1;
        private const int StreamReset = 2;
        private const int StreamStart = 3;
        private const int StreamStop = 4;
        private const byte StreamNoError = 0;

        /// <summary>Delay between two streamed answers.</summary>
        private const int StreamGapMs = 10;

        public Readhead Readhead = new Readhead();
        public byte PicVersion = 0x21;
        public byte HardwareVariant = 1;     // StdAcidDualLimit
        public byte SoftwareVariant = 0;     // StdAcid
        /// <summary>10 bit supply ADC, 6.6 V full scale.</summary>
        public int SupplyAdc = 775;
        /// <summary>LED colour, 0 when blank.</summary>
        public byte LedColour;
        public byte RefMarkFlag;
        public byte LimitFlags;
        /// <summary>Stream commands loaded, in order.</summary>
        public List<byte[]> StreamCommands = new List<byte[]>();

        private readonly Pty pty;
        private readonly object stateLock = new object();
        private readonly Thread readThread;
        private Thread streamThread;
        private volatile bool streaming;
        private volatile bool closing;

        /// <summary>
        /// Serves the dongle on a pseudo-terminal linked to portName.
        /// </summary>
        public Dongle(string portName)
        {
            pty = new Pty(portName);
            readThread = new Thread(ReadFrames) { IsBackground = true };
            readThread.Start();
        }

        /// <summary>
        /// Stops streaming and serving, and removes the port.
        /// </summary>
        public void Dispose()
        {
            streaming = false;
            closing = true;
            readThread.Join();
            streamThread?.Join();
            pty.Dispose();
        }

        // Collects frames: STX STX, data and checksum with DLE escapes, ETX.
        private void ReadFrames()
        {
            byte[] buffer = new byte[256];
            List<byte> frame = new List<byte>();
            int stxCount = 0;
            bool escaped = false;

            while (!closing)
            {
                int count = pty.Read(buffer, 50);
                for (int i = 0; i < count; i++)
                {
                    byte received = buffer[i];
                    if (stxCount < 2)
                    {
                        stxCount = received == Stx ? stxCount + 1 : 0;
                        frame.Clear();
                    }
                    else if (escaped)
                    {
                        frame.Add(received);
                        escaped = false;
                    }
                    else if (received == Dle)
                    {
                        escaped = true;
                    }
                    else if (received == Etx)
                    {
                        Received(frame.ToArray());
                        stxCount = 0;
                    }
                    else
                    {
                        frame.Add(received);
                    }
                }
            }
        }

        // Acts on a whole frame whose checksum is right.
        private void Received(byte[] frame)
        {
            byte sum = 0;
            foreach (byte frameByte in frame)
            {
                sum += frameByte;
            }

            if (frame.Length >= 2 && sum == 0xFF)
            {
                byte[] data = new byte[frame.Length - 1];
                Array.Copy(frame, data, data.Length);

                if (data[0] == Stream)
                {
                    StreamOperation(data);
                }
                else
                {
                    Send(Answer(data));
                }
            }
        }

        // Answers one command as the dongle does, null when it has no answer.
        private byte[] Answer(byte[] data)
        {
            byte[] answer = null;

            lock (stateLock)
            {
                switch (data[0])
                {
                    case ReadPicVersion:
                        answer = new byte[] { ReadPicVersion, PicVersion };
                        break;
                    case ReadVariant:
                        answer = new byte[] { ReadVariant, (byte)(HardwareVariant | SoftwareVariant << 4) };
                        break;
                    case ReadSupplyVoltage:
                        answer = new byte[] { ReadSupplyVoltage, (byte)SupplyAdc, (byte)(SupplyAdc >> 8) };
                        break;
                    case ReadRefMarkFlag:
                        answer = new byte[] { ReadRefMarkFlag, RefMarkFlag };
                        break;
                    case ReadLimitFlags:
                        answer = new byte[] { ReadLimitFlags, LimitFlags };
                        break;
                    case SetLed:
                        LedColour = (byte)((data[1] & 0x80) == 0x80 ? data[1] & 0x7F : 0);
                        break;
                    case WriteLin:
                        byte[] linFrame = new byte[data.Length - 1];
                        Array.Copy(data, 1, linFrame, 0, linFrame.Length);
                        Readhead.Write(linFrame, false);
                        break;
                    case ReadLin:
                        answer = AnswerLinRead(data[1], data[2]);
                        break;
                }
            }

            return answer;
        }

        // [ReadLin, PID, count - 1 data bytes, LIN checksum, error], error 1 when no readhead frame answers.
        private byte[] AnswerLinRead(byte pid, int count)
        {
            byte[] linData = new byte[count - 1];
            byte[] readheadData = Readhead.Read(pid & 0x3F);
            byte[] answer = new byte[count + 3];

            if (readheadData != null)
            {
                Array.Copy(readheadData, linData, Math.Min(readheadData.Length, linData.Length));
            }
            answer[0] = ReadLin;
            answer[1] = pid;
            linData.CopyTo(answer, 2);
            answer[count + 1] = Readhead.Checksum(pid, linData);
            answer[count + 2] = (byte)(readheadData == null ? 1 : 0);

            return answer;
        }

        // Load, Reset, Start or Stop; Load and Reset answer one StreamErrors byte.
        private void StreamOperation(byte[] data)
        {
            int operation = data[1] >> 4;

            lock (stateLock)
            {
                if (operation == StreamLoad)
                {
                    byte[] command = new byte[data.Length - 1];
                    Array.Copy(data, 1, command, 0, command.Length);
                    command[0] = (byte)(command[0] & 0x0F);
                    StreamCommands.Add(command);
                }
                else if (operation == StreamReset)
                {
                    StreamCommands.Clear();
                }
            }

            if (operation == StreamLoad || operation == StreamReset)
            {
                Send(new byte[] { StreamNoError });
            }
            else if (operation == StreamStart && !streaming)
            {
                streaming = true;
                streamThread = new Thread(StreamCommandsInTurn) { IsBackground = true };
                streamThread.Start();
            }
            else if (operation == StreamStop)
            {
                streaming = false;
            }
        }

        // Repeats the loaded commands in turn, sending each answer as it would be sent alone.
        private void StreamCommandsInTurn()
        {
            int next = 0;

            while (streaming)
            {
                byte[] command = null;
                lock (stateLock)
                {
                    if (StreamCommands.Count > 0)
                    {
                        command = StreamCommands[next++ % StreamCommands.Count];
                    }
                }
                if (command != null)
                {
                    Send(Answer(command));
                }
                Thread.Sleep(StreamGapMs);
            }
        }

        // Frames and writes an answer: STX STX, escaped data and inverted sum, ETX.
        private void Send(byte[] data)
        {
            if (data != null)
            {
                byte[] frame = new byte[data.Length * 2 + 5];
                int length = 0;
                byte sum = 0;

                frame[length++] = Stx;
                frame[length++] = Stx;
                foreach (byte dataByte in data)
                {
                    sum += dataByte;
                }
                byte[] body = new byte[data.Length + 1];
                data.CopyTo(body, 0);
                body[data.Length] = (byte)~sum;
                foreach (byte bodyByte in body)
                {
                    if (bodyByte == Stx || bodyByte == Etx || bodyByte == Dle)
                    {
                        frame[length++] = Dle;
                    }
                    frame[length++] = bodyByte;
                }
                frame[length++] = Etx;

                lock (pty)
                {
                    pty.Write(frame, length);
                }
            }
        }
    }
}
