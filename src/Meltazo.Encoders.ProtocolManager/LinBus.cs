using System;
using Meltazo.Encoders.ProtocolManager;

namespace Meltazo.Encoders.ProtocolManager
{
	public class LinBus
	{
		private SerialComs serialComs;
		public LinBus(SerialComs serial)
		{
			serialComs= serial;
		}

		/// <summary>
		/// Returns a 20-byte buffer whatever arrived; the payload length is receivedDataLength
		/// minus 2, not the array length.
		/// </summary>
		public byte[] ReadDataField(out int receivedDataLength, out bool frameError)
		{
			byte[] responseBuffer = new byte[20];
			byte[] dataBuffer = new byte[responseBuffer.Length];	//we know the response will be no bigger than 20
			bool checksumBad = false;
			bool timedOut=false;
			bool checksumOkReceived = false;

			responseBuffer = serialComs.ReadDataField(out receivedDataLength, out checksumOkReceived, out timedOut);

			//just handle a LIN response
			responseBuffer[1] = (byte)(responseBuffer[1] & 0x3F);	//clear the top two header bits

			//see if the response was valid, it should be with extended checksum
			if (!timedOut && checksumOkReceived)
			{
				// A frame too short or too long to fit is flagged bad and nothing is copied, so
				// the buffer stays zeroed.
				if (receivedDataLength < 2 || receivedDataLength - 2 > dataBuffer.Length)
				{
					checksumBad = true;
				}
				else
				{
					// A nonzero last byte flags the frame bad, yet the copy below still runs; 10
					// bytes received give bytes 1 to 8.
					if (responseBuffer[receivedDataLength - 1] != 0) //see if its possibly an identifier parity error
					{
						checksumBad = true;
					}
					//remove the LIN headers and checksum
					Array.Copy(responseBuffer, 1, dataBuffer, 0, receivedDataLength-2);
				}
				
			}
			// A timeout or a missing checksum-ok flag also counts as an error, and then nothing
			// was copied.
			frameError = checksumBad || timedOut || (!checksumOkReceived);
			return dataBuffer;
		}

		public bool SendReadLinFrame(byte[] linFrame)
		{
			//made a seperate Read and Write so that if they ever separate data types are changed at a later date 
			//they can easilty be seperated
			byte[] serialFrame = new byte[linFrame.Length + 1];		//we need room to add the com command byte
			// The command byte goes first and the LIN frame follows unchanged.
			serialFrame[0] = (byte)SerialFrameCommand.RequestLinData;
			Array.Copy(linFrame, 0, serialFrame, 1, linFrame.Length);//copy the lin frame after the com command
			bool results = serialComs.WriteFrame(serialFrame);
			return(results);
		}

		public byte[] CreateReadLinFrame(byte[] linFrame)
		{
			byte[] serialFrame = new byte[linFrame.Length + 1];		//we need room to add the com command byte
			serialFrame[0] = (byte)SerialFrameCommand.RequestLinData;
			Array.Copy(linFrame, 0, serialFrame, 1, linFrame.Length);//copy the lin frame after the com command
			return (serialFrame);
		}
		public bool SendWriteLinFrame(byte[] linFrame)
		{
			//made a seperate Read and Write so that if they ever separate data types are changed at a later date 
			//they can easilty be seperated
			byte[] serialFrame = new byte[linFrame.Length + 1];		//we need room to add the com command byte
			serialFrame[0] = (byte)SerialFrameCommand.WriteLinData;
			Array.Copy(linFrame, 0, serialFrame, 1, linFrame.Length);//copy the lin frame after the com command
			bool results = serialComs.WriteFrame(serialFrame);
			return(results);
		}

		public byte[] CreateWriteLinFrame(byte[] linFrame)
		{
			byte[] serialFrame = new byte[linFrame.Length + 1];		//we need room to add the com command byte
			serialFrame[0] = (byte)SerialFrameCommand.WriteLinData;
			Array.Copy(linFrame, 0, serialFrame, 1, linFrame.Length);//copy the lin frame after the com command
			return (serialFrame);
		}
	}
}
