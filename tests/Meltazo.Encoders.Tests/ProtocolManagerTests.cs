using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Meltazo.Encoders.ProtocolManager;
using Meltazo.Encoders.Swift;
using Meltazo.Encoders.UsbDongle;
using Xunit;

namespace Meltazo.Encoders.Tests
{
    /// <summary>
    /// SerialComs framing and LinBus transport.
    /// </summary>
    public class ProtocolManagerTests : DongleTest
    {
        /// <summary>
        /// Closes the port, then reopens it with the same name, so the port is open again when the
        /// test ends.
        /// </summary>
        [Fact]
        public void OpenAndCloseThePort()
        {
            byte version = 0;
            Assert.True(Serial.serialPort.IsOpen);
            Assert.True(new DongleInterface(ref Serial).GetPicSoftwareVersion(out version));

            Serial.CloseComms();
            // CloseComms drops the port object, not just its open state.
            Assert.Null(Serial.serialPort);
            Assert.True(Serial.OpenComms(Port));
        }

        [Fact]
        public void FramesAreEscapedAndChecksummedBothWays()
        {
            int length = 0;
            bool checksumOk = false;
            bool timedOut = true;

            // Out: data bytes 0x04 and 0x55 and the checksum 0x05 go escaped; the dongle stores the stream load.
            Assert.True(Serial.WriteFrame(new byte[] { 0xFC, 0x15, 0x04, 0x55, 0x90 }));
            byte[] answer = Serial.ReadDataField(out length, out checksumOk, out timedOut);
            // The stored load is compared after unescaping, so escaping must round-trip both ways.
            Assert.Equal(new byte[] { 0x05, 0x04, 0x55, 0x90 }, Dongle.StreamCommands[0]);
            Assert.True(checksumOk && !timedOut);
            // The reply's data field is a single zero byte.
            Assert.Equal(1, length);
            Assert.Equal(0, answer[0]);

            // Back: [0xFF, 0xFB] has the checksum 0x05, escaped just before the end of frame.
            Dongle.PicVersion = 0xFB;
            Serial.WriteFrame(new byte[] { 0xFF });
            answer = Serial.ReadDataField(out length, out checksumOk, out timedOut);
            Assert.True(checksumOk && !timedOut);
            // The reply carries two bytes, and the version set above is at index 1.
            Assert.Equal(2, length);
            Assert.Equal(0xFB, answer[1]);
        }

        [Fact]
        public void LinReadCarriesParityAndReturnsTheAnswer()
        {
            HandleLinFrames linFrames = new HandleLinFrames(ref Lin);
            int length = 0;
            bool frameError = true;
            Dongle.Readhead.PicSoftwareVersion = 0x3C;

            // The ID goes out with LIN parity in bits 6 and 7: 54 (0x36) gains P0 to give 0x76,
            // and 52 (0x34) gains P1 to give 0xB4. The second byte is the length.
            Assert.Equal(new byte[] { 0x76, 7 }, linFrames.CreateReadLinCommand(54, 7));
            byte[] command = linFrames.CreateReadLinCommand(52, 2);
            Assert.Equal(new byte[] { 0xB4, 2 }, command);
            Assert.True(linFrames.SendReadLinFrame(command));
            byte[] data = linFrames.ReadDataField(out length, out frameError);

            Assert.False(frameError);
            // The answer starts with the unprotected ID, then the version set on the fake
            // readhead.
            Assert.Equal(new byte[] { 52, 0x3C }, new byte[] { data[0], data[1] });
        }

        [Fact]
        public void ErrorPaths()
        {
            HandleLinFrames linFrames = new HandleLinFrames(ref Lin);
            SerialComs other = new SerialComs();
            int length = 0;
            bool frameError = false;
            bool checksumOk = false;
            bool timedOut = false;
            byte version = 0;
            string unopenable = Port + "0";

            // A LIN read that the readhead does not answer is a frame error.
            linFrames.SendReadLinFrame(linFrames.CreateReadLinCommand(60, 2));
            linFrames.ReadDataField(out length, out frameError);
            Assert.True(frameError);

            // A read waiting on the port keeps its lock while another SerialComs is made.
            Task waitingRead = Task.Run(() => Serial.ReadDataField(out length, out checksumOk, out timedOut));
            // Gives the read time to start waiting on the port before the second SerialComs is
            // made.
            Thread.Sleep(100);
            new SerialComs();
            Assert.True(waitingRead.Wait(5000) && timedOut);

            // A closed port writes nothing.
            Serial.CloseComms();
            Assert.False(Serial.WriteFrame(new byte[] { 0xFF }));
            Assert.False(new DongleInterface(ref Serial).GetPicSoftwareVersion(out version));

            // A read of the closed port fails, and leaves the port's read lock to the next reader.
            Record.Exception(() => Serial.ReadDataField(out length, out checksumOk, out timedOut));
            Task nextRead = Task.Run(() => Serial.ReadDataField(out length, out checksumOk, out timedOut));
            // WaitAny returns -1 on timeout, so 0 means the next read was not held by a lock.
            Assert.Equal(0, Task.WaitAny(new Task[] { nextRead }, 5000));

            // A name that is not a port, or a listed port that does not open, is refused,
            // and the same SerialComs then opens the port.
            Assert.False(other.OpenComms("/dev/ttyUSBnope"));
            // Makes the made-up name look like a listed tty device.
            Directory.CreateDirectory("/sys/class/tty/" + Path.GetFileName(unopenable) + "/device/tty");
            // /dev/null exists but is not a serial port, so opening it fails.
            File.CreateSymbolicLink(unopenable, "/dev/null");
            bool opened = other.OpenComms(unopenable);
            // Removed before the assert, so a failed assert does not leave the link behind.
            File.Delete(unopenable);
            Assert.False(opened);
            // Run with a timeout, so a hang after the failed open fails the test instead of
            // blocking it.
            Task<bool> open = Task.Run(() => other.OpenComms(Port));
            Assert.True(open.Wait(5000) && open.Result);
            other.CloseComms();
        }
    }
}
