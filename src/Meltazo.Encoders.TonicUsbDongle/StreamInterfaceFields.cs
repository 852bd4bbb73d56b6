using Meltazo.Encoders.ProtocolManager;
using Meltazo.Encoders.Swift;

namespace Meltazo.Encoders.UsbDongle
{
    /// <summary>
    /// Defines the device specific interface comands: construction and streaming state.
    /// </summary>
    public partial class StreamInterface
    {
        // Full turn of the refmark phase in degrees (see the 0/360 handling in CalculateRefMarkSpread).
        private const int MinRefMarkSpreadDefault = 360;

        private LinBus linBus;
        private StreamLoader streamLoader;

        private EncoderDirection headDirection;
        /// <summary>
        /// 1 raises every radius sample.
        /// </summary>
        private int signalSizeSampleRate = 1;
        private int signalSizeSamples;
        /// <summary>
        /// Holds the MSB part of the radius until its LSB frame arrives.
        /// </summary>
        private int currentCordicRadius;

        private int refmarkPhaseStart;
        private int refmarkPhaseEnd;
        private int previousRefmarkStartAngle;
        private int previousRefmarkEndAngle;
        private int previousRefmarkCentreAngle;
        private int refmarkCentreAngle;
        private bool gotNewRefmark;
        private int refmarkSpreadMax;
        /// <summary>
        /// Starts with min 360 and max 0, the same inverted bounds ClearRefMarkSpread restores.
        /// </summary>
        private int refmarkSpreadMin = MinRefMarkSpreadDefault;
        private bool spreadCrosses0_360DegreeRegion;
        private bool gotFirstValidRefMark;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="lin">LIN bus the stream commands are framed for</param>
        /// <param name="loader">Loader that sends the stream commands to the dongle</param>
        public StreamInterface(ref LinBus lin, ref StreamLoader loader)
            : base(ref lin)
        {
            linBus = lin;
            streamLoader = loader;
        }
    }
}
