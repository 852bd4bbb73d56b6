// Stand-in for the Meltazo encoder readhead behind the USB dongle (a device this machine lacks),
// not part of the libraries: it keeps the readhead's registers and acts on the LIN frames sent to it.
using System;
using System.Text;

namespace DongleStandIn
{
    /// <summary>
    /// One Tonic readhead: FPGA registers, EEPROM and PIC, as state that a test may set.
    /// </summary>
    public class Readhead
    {
        // LIN frame ids, as the libraries use them.
        private const int TonicCalibration = 0x00;
        private const int TonicAgcState = 0x01;
        private const int TonicSelectVx = 0x06;
        private const int WriteEeprom = 34;
        private const int WriteFpga = 35;
        private const int ChooseFpgaAddress = 36;
        private const int ChooseEepromRegister = 37;
        private const int SetPicId = 39;
        private const int ToggleTonicCalAgc = 42;
        private const int EchoToTonic = 43;
        private const int SetSecurityFlag = 44;
        private const int GetFpgaData = 48;
        private const int GetEepromData = 49;
        private const int GetPicSoftwareVersion = 52;
        private const int GetPicCodeVariant = 53;
        private const int GetPicId = 54;
        private const int GetVxAdc = 58;
        private const int SecurityFlagRegister = 0x41;

        /// <summary>FPGA registers by register number; address = register x 2 (+128 to write).</summary>
        public byte[] Fpga = new byte[64];
        /// <summary>EEPROM registers.</summary>
        public byte[] Eeprom = new byte[256];
        public string PicId = "TN4817";
        public byte PicSoftwareVersion = 0x17;
        public byte PicCodeVariant = 0x02;
        /// <summary>10 bit VX ADC reading.</summary>
        public int VxAdc = 500;
        /// <summary>Tonic cal (0x02) and AGC (0x01) lines, toggled by frame 42.</summary>
        public byte TonicCalAgcLines;
        /// <summary>Last Tonic command: frame id then data; null before the first.</summary>
        public byte[] LastTonicCommand;
        /// <summary>Whether the last Tonic command came wrapped in frame 43.</summary>
        public bool LastTonicCommandEchoed;

        private byte fpgaAddress;
        private byte eepromRegister;

        /// <summary>
        /// A Tonic readhead at x1000 interpolation, standing still over its refmark.
        /// </summary>
        public Readhead()
        {
            byte[] config = { 0x00, 0x00, 0x9C, 0x84, 0x1F, 0x3D, 0x07, 0x00, 0xCE, 0x64, 0x48, 0x3F };
            Array.Copy(config, Fpga, config.Length);
            Array.Copy(config, Eeprom, config.Length);
            Fpga[0x1F] = 0x01;   // hardware: E+/E
            Fpga[0x20] = 0x22;   // firmware variant Std, device Tonic
            Fpga[0x21] = 0x15;   // FPGA code version
            Fpga[0x23] = 0x02;   // quadrant and refmark info, bit 7 clear: forwards
            Fpga[0x24] = 0x6B;   // CORDIC angle
            Fpga[0x25] = 0x9A;   // CORDIC radius MSB
            Fpga[0x26] = 0x35;   // CORDIC angle and radius LSBs
            Fpga[0x2A] = 0x3B;   // refmark phasing: start 3, end 11
        }

        /// <summary>
        /// Acts on a LIN write frame [PID, data..., checksum]; a frame whose checksum is wrong is ignored.
        /// </summary>
        public void Write(byte[] frame, bool echoed)
        {
            int id = frame[0] & 0x3F;
            byte[] data = new byte[frame.Length - 2];
            Array.Copy(frame, 1, data, 0, data.Length);

            if (frame[frame.Length - 1] == Checksum(frame[0], data))
            {
                switch (id)
                {
                    case WriteFpga:
                        Fpga[(data[0] & 0x7F) >> 1] = data[1];
                        break;
                    case WriteEeprom:
                        Eeprom[data[0]] = data[1];
                        break;
                    case ChooseFpgaAddress:
                        fpgaAddress = data[0];
                        break;
                    case ChooseEepromRegister:
                        eepromRegister = data[0];
                        break;
                    case SetPicId:
                        PicId = Encoding.ASCII.GetString(data, 0, 6);
                        break;
                    case SetSecurityFlag:
                        Eeprom[SecurityFlagRegister] = data[0];
                        break;
                    case ToggleTonicCalAgc:
                        TonicCalAgcLines ^= data[0];
                        break;
                    case EchoToTonic:
                        byte[] tonicFrame = new byte[data[0]];
                        Array.Copy(data, 1, tonicFrame, 0, tonicFrame.Length);
                        Write(tonicFrame, true);
                        break;
                    case TonicCalibration:
                    case TonicAgcState:
                    case TonicSelectVx:
                        LastTonicCommand = new byte[data.Length + 1];
                        LastTonicCommand[0] = (byte)id;
                        data.CopyTo(LastTonicCommand, 1);
                        LastTonicCommandEchoed = echoed;
                        break;
                }
            }
        }

        /// <summary>
        /// Answers a LIN read of a frame id; null when the readhead has no such frame.
        /// </summary>
        public byte[] Read(int id)
        {
            byte[] answer = null;

            switch (id)
            {
                case GetFpgaData:
                    answer = new byte[] { fpgaAddress, Fpga[(fpgaAddress & 0x7F) >> 1] };
                    break;
                case GetEepromData:
                    answer = new byte[] { eepromRegister, Eeprom[eepromRegister] };
                    break;
                case GetPicSoftwareVersion:
                    answer = new byte[] { PicSoftwareVersion };
                    break;
                case GetPicCodeVariant:
                    answer = new byte[] { PicCodeVariant };
                    break;
                case GetPicId:
                    answer = Encoding.ASCII.GetBytes(PicId);
                    break;
                case GetVxAdc:
                    answer = new byte[] { (byte)((VxAdc >> 8) & 0x03), (byte)VxAdc };
                    break;
            }

            return answer;
        }

        /// <summary>
        /// LIN 2.0 checksum: the inverted 8 bit sum with carry of the PID and the data.
        /// </summary>
        public static byte Checksum(byte pid, byte[] data)
        {
            int sum = pid;
            foreach (byte dataByte in data)
            {
                sum += dataByte;
                if (sum > 0xFF)
                {
                    sum -= 0xFF;
                }
            }
            return (byte)~sum;
        }
    }
}
