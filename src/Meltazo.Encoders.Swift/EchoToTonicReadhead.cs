using System;

namespace Meltazo.Encoders.Swift
{
    /// <summary>
    /// Every write frame is wrapped as the payload of an EchoTonicCmdFrameID write.
    /// </summary>
    public class EchoToTonicReadhead : TonicReadhead
    {
        public EchoToTonicReadhead(ref Meltazo.Encoders.ProtocolManager.LinBus lin)
            : base(ref lin)
        {

        }

        protected override byte[] CreateWriteLinCommand(byte frameID, byte[] data)
        {
            byte[] linCommand;
            linCommand = base.CreateWriteLinCommand(frameID, data);
            byte[] echoFrame = CreateTonicEchoFrame(linCommand);

            return echoFrame;
        }

        protected override bool SendWriteLinFrame(byte[] linFrame)
        {
            bool linFrameSent = false;
            // The base send is followed by a pause, so every wrapped write takes at least 100 ms.
            linFrameSent = base.SendWriteLinFrame(linFrame);

            //wait for responses. Max of 50ms is needed by the Echo firmware 
            System.Threading.Thread.Sleep(100);

            return linFrameSent;
        }

        /// <summary>
        /// Calls base.CreateWriteLinCommand rather than the override, so the frame is wrapped once
        /// and not recursively.
        /// </summary>
        private byte[] CreateTonicEchoFrame(byte[] data)
        {
            // Payload is the inner frame length followed by the frame, so a 4-byte frame becomes
            // 04 plus those 4 bytes.
            byte[] echoData = new byte[data.Length + 1]; //+1 for number of bytes

            //first byte is the data length(number of bytes)
            echoData[0] = (byte)data.Length;
            Array.Copy(data, 0, echoData, 1, data.Length);

            //Tonic lin commands are wrapped in an ACID lin frame command
            byte[] tonicCommand = base.CreateWriteLinCommand(EchoTonicCmdFrameID, echoData);

            return tonicCommand;
        }
    }
}
