using System;
using System.IO.Ports;
using System.Threading;
using Meltazo.Encoders.ProtocolManager;

namespace Meltazo.Encoders.ProtocolManager
{

	/// <summary>
	/// Wraps one SerialPort and frames data as STX STX, DLE-escaped payload, inverted checksum,
	/// ETX. Opens, closes and writes share writeLock while reads use readLock, so a read can run
	/// alongside a write.
	/// </summary>
	public class SerialComs : IDisposable
	{
	
		//encamsulation private constants
		private const byte STX = 0x55;
		private const byte ETX = 0x04;
		private const byte DLE = 0x05;
		private const byte ESC = 0x21;

		/// <summary>
		/// ReadDataField stops storing once this many raw bytes, escapes included, have arrived.
		/// </summary>
		private const int MaxReceiveBuffer = 200;
		private const int STXindex1 = 0;
		private const int STXindex2 = 1;
		private const int CMDindex = 2;
		//the transmission type and instruction follows the LIN frame which starts at index 2;
		private const int TransmissionTypeIndex = 2;
		private const int InstructionByte = 3;
		//we know the Transmission type and the identifier and crc leaving only the data in between
		private const int EndOfTransmissionAndCrc = 2;
		private const int RecievedLinCrcIndexFromEnd = 4;
		private const int ErrorIndex = 2;
		/// <summary>
		/// Smallest buffer size used for packing and unpacking, even for short frames.
		/// </summary>
		private const int MaxWriteBuffer = 50;

		//encapsulate Public varialbes Variables
		
		public SerialPort serialPort = null;
		/// <summary>
		/// Starts true so the wait in OpenComms passes before any port exists. Only OpenComms
		/// clears it, and only Dispose sets it again.
		/// </summary>
		private volatile bool disposed = true;
		private object writeLock;
		private object readLock;

		public SerialComs()
		{
			writeLock= new object(); //use Same object to stop throwing away reads that conflict with writes
			readLock = new object();   //use different object for reads
			serialPort= null;
		}
		/// <summary>
		/// closes a com port
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Does nothing once disposed is true, so repeated Dispose or CloseComms calls are
			// harmless.
			if (!this.disposed)
			{
				if (disposing)
				{
					try
					{
						// Dispose managed resources.
						serialPort.Close();
					}
					catch(Exception)
					{
						// don't care its disposing anyway
					}
					// Cleared even when Close threw, so the next OpenComms builds a new port.
					serialPort = null;
					disposed = true;
				}
			}
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// opens com comms after checking whether the com port exsists and settign the baudrate
		/// SEE: Encapsulate for currently settings, if the com port does not exsist, or if the 
		/// com fails to open returs false.  
		/// </summary>
		/// <param name="comPortToOpen"></param>
		/// <returns></returns>
		public bool OpenComms(string comPortToOpen)
		{
			bool returnStatus = false;
			// Spins until any held port has been disposed. The first open passes straight through
			// because disposed starts true.
			while (!disposed)
			{
				//wait until its been disposed
			}
			Monitor.Enter(writeLock);
				//check for the accuracy of the serial port name, do not open on exception
				//as some PC's may have internal usage of the serial ports, and we wish to avoid them
				//so see if GetportNames contains port name in question
			if(serialPort ==null)
			{
					bool portFound=false;
					// Only a name listed by GetPortNames is opened, and the match is exact and
					// case-sensitive.
					string[] comPortsFound = SerialPort.GetPortNames();
					foreach (string comPortNameFound in comPortsFound)
					{
						if (comPortNameFound == comPortToOpen) {
							portFound = true;
							break;
						}
					}
					if (portFound)
					{
						serialPort = new SerialPort(comPortToOpen,
							ProtocolSettings.Default.SerialPortBaudRate,
							ProtocolSettings.Default.Parity,
							ProtocolSettings.Default.DataBits);
						// Cleared before Open so that the Dispose after a failed open really
						// closes and drops the port.
						disposed = false;
						serialPort.ReadTimeout= ProtocolSettings.Default.WaitCheckReadInMilliseconds;
						try
						{
							serialPort.Open();
						}
						catch
						{
							//dont care if it opens or not as there is a status flag that tells the user
						}
						// IsOpen is the only success signal, because exceptions from Open are
						// swallowed.
						returnStatus = serialPort.IsOpen;
						if (!returnStatus)
						{
							//release the port that did not open, else the next open waits for it for ever
							Dispose();
						}
					}
				}
			Monitor.Exit(writeLock);
			return returnStatus;
		}
		/// <summary>
		/// closes the comms
		/// </summary>
		public void CloseComms()
		{
			Monitor.Enter(writeLock);
			if (serialPort!=null)
			{
				Dispose();
			}
			Monitor.Exit(writeLock);
		}
		/// <summary>
		///writes a packet to serial port absorbing exceptions
		///returns true if the port is open 
		///returns false if the port is not open or the serial port write fails
		/// </summary>
		/// <param name="DataField"></param>
		/// <returns></returns>
		public bool WriteFrame(byte[] DataField)
		{	
			
			bool returnStatus = false;
			Monitor.Enter(writeLock);
			try
			{
					// With no port, or a closed port, nothing is written and false is returned.
					if (((serialPort != null) && (serialPort.IsOpen)))
				{
					//create a destination after packing the data
					//then create a localiztion for the information
					
					int length =0;
					// length counts the packed bytes. The buffer is usually longer, so only length
					// bytes go out.
					byte[] _localCommandBuffer =  PacketData(DataField, out length);
					returnStatus = true;
					//write the data
					try
					{
						serialPort.Write(_localCommandBuffer, 0, length);
					}
					catch
					{
						//catch to stop the exception, but return false.
						returnStatus = false;
					}
					
				}
			}
			finally
			{
				Monitor.Exit(writeLock);
			}
			return returnStatus;
		}

		/// <summary>
		/// 
		/// Read
		/// </summary>
		/// <param name="receivedDataLength"></param>
		/// <returns></returns>
		public byte[]  ReadDataField(out int receivedDataLength, out bool checksumok,out bool timedOut)
		{
			int receivedLength=0;
			int dataIndex=0;
			int numBytesRead=0;
			bool readFrame=true;
			// Raw bytes, escapes included, are stored here before unpacking.
			byte [] dataBuffer=new byte[MaxReceiveBuffer];
			timedOut=false;
			DateTime timeOut;
			// Whole-frame deadline, separate from the per-byte ReadTimeout set when the port
			// opened.
			timeOut = DateTime.Now.AddSeconds(ProtocolSettings.Default.ReadTimeOutInSeconds);
			Monitor.Enter(readLock);
			try
			{
			while (readFrame)
			{
				try
				{
					// A full buffer ends the read without setting timedOut, and the partial frame
					// is still unpacked.
					if (dataIndex == MaxReceiveBuffer) {
						readFrame = false;
						numBytesRead = 0;
					}
					else
					{
						// One byte per call, so the end-of-frame test runs after every byte.
						numBytesRead = serialPort.Read(dataBuffer, dataIndex, 1);
					}
				}
				catch (TimeoutException)
				{
					// A single byte read timing out ends the whole frame.
					timedOut=true;
					readFrame=false;
				}
				// numBytesRead is 0 after a timeout or a full buffer, so neither count moves.
				dataIndex += numBytesRead;
				receivedLength += numBytesRead;
				if (receivedLength > 1)
				{
					// ETX ends the frame unless a DLE before it marks it as data. DLE DLE ETX is
					// an escaped DLE followed by a real ETX.
					if (((dataBuffer[receivedLength - 1] == ETX) && (dataBuffer[receivedLength - 2] != DLE)) ||
						((dataBuffer[receivedLength - 1] == ETX) && (dataBuffer[receivedLength - 2] == DLE) && (dataBuffer[receivedLength - 3] == DLE)))
					{
						readFrame = false;
					}
				}
				// Checked after every byte, so a steady stream without an ETX still ends.
				if(DateTime.Now>timeOut) {
					timedOut=true;
					readFrame=false;
				}
			}
			// Unpacking also runs after a timeout, so callers must check timedOut and checksumok.
			dataBuffer=UnPacketDataFrame(dataBuffer, ref receivedLength, out checksumok);	
			receivedDataLength = receivedLength;
			}
			finally
			{
				Monitor.Exit(readLock);
			}
			return dataBuffer;
		}

		/// <summary>
		/// PacketData(byte[] dataFeild, out int length)
		/// 
		/// Standard Unframe
		///  <SOH> <STX> data 1 ... data N <Checksum> 
		///  
		///  192 => SOH
		///  85 => STX
		/// 
		/// 
		/// Complex Meltazo Frame
		///  PacketDataFrame  <STX> <STX> framedata 1 ... framedata N <Checksum>MSB <Checksum>LSB <Status>MSB <Status>LSB <ETX> 
		///  int length, byte[] dataFeild
		///  
		///  <STX>
		///  85 => STX
		/// 
		///  Data buffer (Receiving) and DataField (Reading) are unpacked
		///  Client -> Server is the frame which is converted to a packet to enable better protocol sending
		///  
		///  PacketContext
		///  Server->frameData->Packet->tx-> Client
		///  
		///  ReadContext
		///  Client-> Packet -> tx-> Server -> frameData
		///  
		/// 
		/// 
		/// </summary>
		/// <param name="dataFeild"></param>
		/// <param name="length"></param>
	    private byte[] PacketData(byte[] dataFeild, out int length)
		{
			// Byte sum of the unescaped data, wrapping at 256. Example: data 01 02 packs as 55 55
			// 01 02 FC 04, since ~0x03 is 0xFC.
			byte byteCheckSum  = 0;
			//room for the two STXs, every data byte and the checksum escaped, and the ETX
			byte[] commandBuffer = new byte[Math.Max(MaxWriteBuffer, (dataFeild == null ? 0 : dataFeild.Length * 2) + 5)];
			// Two STX bytes open every frame, and UnPacketDataFrame rejects anything else.
			commandBuffer[0] = STX;
			commandBuffer[1] = STX;
			length = 2;
			//add 2 to account for STX which has been placed in the buffer
			if(dataFeild!=null)
			{
				foreach (byte dataByte in dataFeild)
				{
						switch(dataByte)
					{
					// STX, ETX and DLE get a DLE in front so the receiver cannot take them for
					// framing. Example: data 04 goes out as 05 04.
					case STX :
						commandBuffer[length++] = DLE;
						break;
					case ETX :
						commandBuffer[length++] = DLE;
						break;
					case DLE :
						commandBuffer[length++] = DLE;
						break;
					}
						commandBuffer[length++] = dataByte;
					// The checksum adds the byte before escaping.
					byteCheckSum += dataByte;
				}
			}
			//the inverted check sum
			byteCheckSum = (byte)(~byteCheckSum); 
			// The checksum byte is escaped the same way as data.
			switch(byteCheckSum)
			{
				case STX :
					commandBuffer[length++] = DLE;
					break;
				case ETX :
					commandBuffer[length++] = DLE;
					break;
				case DLE :
					commandBuffer[length++] = DLE;
					break;
			}
			commandBuffer[length++] = byteCheckSum;
			// A single unescaped ETX closes the frame.
			commandBuffer[length++] = ETX;
			return commandBuffer;
		}
		/// <summary>
		/// UnPacketDataFrame(byte[] dataFrame, out int length)
		/// Receives a byte array of data together with a STOP and START frames
		/// unpacks all DLE, removes the STOP and START returns a buffer of just data
		/// </summary>
		/// <param name="DataFrame"></param>
		/// <param name="length"></param>
		/// <returns>Data array ready for processing or the Lin Error Response</returns>
		private byte[] UnPacketDataFrame(byte[] dataFrame, ref int length, out bool checksumok)
		{
			byte dataByte;
			byte checksum = 0x00;
			checksumok = false;
			// Output is zero-filled and at least MaxWriteBuffer long, so reads past the data give
			// 0.
			byte[] returnDataByteArray = new byte[Math.Max(MaxWriteBuffer, length)];
			//to detect ERROR 0x55 0x55 0x80 = ACK 0x55 0x55 0x24-> com error   0x55 0x55 0x28-> Response error  reset_com
			if (dataFrame[STXindex1] == STX)
			{
				// Without two leading STX bytes the buffer comes back all zero, with length
				// unchanged and checksumok false.
				if (dataFrame[STXindex2] == STX) //STX ok
				{
					dataByte=0;
					// Stops before the last byte, which is the ETX. The checksum byte is decoded
					// and summed like data.
					for (int dataIndex = 2;dataIndex < length - 1 ;dataIndex++) //starts at 2 as we know we have 2 STXs
					{
							// The byte after a DLE is copied as data even when it is STX, ETX or
							// DLE.
							if (dataFrame[dataIndex] == DLE) { //if read a DLE skip it and read the next byte as data
								dataIndex++; 
						}
						returnDataByteArray[dataByte] = dataFrame[dataIndex];
						checksum+=dataFrame[dataIndex];
						dataByte++;
					}
					//chksum is counted as a byte so invert it gets inverted back
					//when ret'd must be ok so ret true
					checksum=(byte)(~checksum);
					// Data plus its inverted sum totals 0xFF, which inverts to 0. Example: 01 02
					// FC sums to 0xFF.
					if (checksum == 0x00) {
						checksumok = true;
					}
					// Drops the checksum byte from the count, so 01 02 FC gives length 2.
					length= dataByte > 0 ? dataByte-1 : 0;
					// Zeroes the slot where the checksum was, so only data followed by zeros
					// remains.
					returnDataByteArray[length] = 0;
				}
			}
			return returnDataByteArray;
		}
	}
}
