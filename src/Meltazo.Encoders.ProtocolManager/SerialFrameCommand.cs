/*
 * Lists the command codes sent as a serial frame's first byte; LinBus uses WriteLinData and
 * RequestLinData.
 */
namespace Meltazo.Encoders.ProtocolManager
{
    public enum SerialFrameCommand
	{
		WriteLinData= 1,
		RequestLinData= 2,
		WriteCounter = 3,
		ReadCounter = 4,
		ReadRefMarkFlag = 5,
		ReadLimitFlags = 6,
		ReadPowerSupplyVoltage = 7,
		SetLedColor = 0xFB,
		Stream = 0xFC,
		Echo = 0xFD,
		ReadDongleVariant = 0xFE,
		ReadPicVersion = 0xFF
	}
}
