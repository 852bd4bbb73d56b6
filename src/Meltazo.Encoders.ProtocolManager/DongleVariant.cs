/*
 * Enumerates hardware and software dongle variants; both enums use 20 for an unrecognised variant.
 */
namespace Meltazo.Encoders.ProtocolManager
{
    public enum DongleHardwareVariant
	{
		StdAcidDualLimit = 1,
		AcidDiffError=2,
		AcidDualRes =3,
		Unknown = 20
	}
	public enum DongleSoftwareVariant
	{
		StdAcid = 0,
		Cubs=1,
		Unknown = 20
	}
}
