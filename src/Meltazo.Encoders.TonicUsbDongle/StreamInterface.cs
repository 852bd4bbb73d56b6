using System;
using System.Linq;
using Meltazo.Encoders.ProtocolManager;
using Meltazo.Encoders.Swift;

namespace Meltazo.Encoders.UsbDongle
{
    /// <summary>
    /// Defines the device specific interface comands.
    /// </summary>
    public partial class StreamInterface : Interfaces
    {
        public delegate void StreamDataUpdateHandler(object sender, StreamDataValue StreamData);
        public event StreamDataUpdateHandler UpdataUIStreaming;


        /// <summary>
        /// Reflects bit 7 of the last QuadrantNumberAndRMLedPhasingColour frame decoded.
        /// </summary>
        public byte HeadDirection
        {
            get { return (byte)headDirection; }
        }

        /// <summary>
        /// Number of radius samples counted before one CordicRadius update is raised. Only an exact
        /// match with the counter raises the update and resets it.
        /// </summary>
        public int SignalSizeSampleRate
        {
            set { signalSizeSampleRate = value; }
        }

        /// <summary>
        /// Sets the fpga up to stream the cordic radius.
        /// </summary>
        /// <returns>true if success, false if not</returns>
        public bool LoadCordicRadiusForStreaming()
        {
            // The radius spans two registers. The MSB frame overwrites the radius and the LSB
            // frame completes it and counts the sample.
            bool success = ReadFPGARegiseterStreamCommand((byte)FPGAEEPROMRegisterMap.CordicRadiusMSB);
            bool success1 = ReadFPGARegiseterStreamCommand((byte)FPGAEEPROMRegisterMap.CordicAngleAndRadiusLSBs);
            // Both loads always run, so the LSB register is queued even if the MSB load failed.
            return success && success1;
        }

        /// <summary>
        /// Sets the fpga up to stream the refmark phase from the encoder head.
        /// </summary>
        /// <returns>true if success, false if not</returns>
        public bool LoadRefMarkPhasingForStreaming()
        {
            bool success = ReadFPGARegiseterStreamCommand((byte)FPGAEEPROMRegisterMap.StartThenEndOfRefMarkPhasing);
            return success;
        }

        /// <summary>
        /// Sets the fpga up to stream the refmark info from the encoder head.
        /// </summary>
        /// <returns>true if success, false if not</returns>
        public bool LoadRefmarkInfoforStreaming()
        {
            bool success = ReadFPGARegiseterStreamCommand((byte)FPGAEEPROMRegisterMap.QuadrantNumberAndRMLedPhasingColour);
            return success;
        }

        /// <summary>
        /// Sets the fpga up to stream the error register from the encoder head.
        /// </summary>
        /// <returns>true if success, false if not</returns>
        public bool LoadErrorRegisterForStreaming()
        {
            bool success = ReadFPGARegiseterStreamCommand((byte)FPGAEEPROMRegisterMap.ErrorStatus);
            return success;
        }

        /// <summary>
        /// Sets the fpga up to stream the VXADC
        /// </summary>
        /// <returns>true if success, false if not</returns>
        public bool LoadReadVXADCforStreaming()
        {
            byte[] command;
            bool success = false;

            // The VX ADC is read directly as a three-byte LIN read frame, with no FPGA register
            // select.
            command = CreateReadLinCommand(ReadVXInputFrameID, (byte)LinDataFieldLength.ThreeByte);
            command = linBus.CreateReadLinFrame(command);

            success = streamLoader.LoadStreamingCommand(command);
            return success;
        }

        /// <summary>
        /// Decode the streaming data sent by the USB dongle. 
        /// </summary>
        /// <param name="data">Newly recieved streaming data</param> 
        public void DecodeStreamData(byte[] data)
        {
            int tmpVXADC = 0;
            int upperByte = 0;
            int lowerByte = 0;

            if (UpdataUIStreaming != null)
            {
                // LIN frames arrive here with the RequestLinData byte removed, so data[0] is the
                // LIN frame ID.
                if (data[0] == GetRequestedFPGADataFrameID)
                {
                    // data[1] carries the register times FPGARegisterMultiplier, as written by
                    // ReadFPGARegiseterStreamCommand. Dividing recovers the register.
                    switch ((FPGAEEPROMRegisterMap)(data[1] / FPGARegisterMultiplier))
                    {
                        case FPGAEEPROMRegisterMap.CordicRadiusMSB:
                            {
                                // E.g. data[2] = 0x2A gives 0x2A0 (672), leaving the low nibble
                                // free for the LSB frame.
                                currentCordicRadius = data[2] * 16; //shift up by 4 bits
                                break;
                            }
                        case FPGAEEPROMRegisterMap.CordicAngleAndRadiusLSBs:
                            {
                                int temp1 = 0;
                                // E.g. 0x2A0 | 0x5 = 0x2A5 (677). Only the value at the sample
                                // that hits the count is raised.
                                temp1 = data[2] & 0xf;  //get the bottom 4 bits of cordic radius
                                currentCordicRadius = currentCordicRadius | temp1;
                                signalSizeSamples++;
                                if (signalSizeSamples == signalSizeSampleRate)  // when sample avarage has completed - send to the user inferface
                                {
                                    UpdataUIStreaming(this, new StreamDataValue(StreamData.CordicRadius, currentCordicRadius));
                                    signalSizeSamples = 0;
                                }
                                break;
                            }
                        //the RM within is the one being used for the human interface.
                        case FPGAEEPROMRegisterMap.StartThenEndOfRefMarkPhasing:
                            {
                                // High nibble is the start phase and low nibble is the end phase,
                                // each 0..15.
                                refmarkPhaseStart = (data[2] & 0xf0) >> 4;
                                refmarkPhaseEnd = data[2] & 0xf;
                                // Events and the centre angle are only updated when either phase
                                // changes. Repeated identical frames raise nothing.
                                if(previousRefmarkStartAngle != refmarkPhaseStart || previousRefmarkEndAngle != refmarkPhaseEnd)
                                {
                                    gotNewRefmark = true;
                                }
                                if (gotNewRefmark)
                                {
                                    // Forwards reports start and end swapped, matching the swap in
                                    // CalculateRMWidth.
                                    if (headDirection == EncoderDirection.Backwards)
                                    {
                                        UpdataUIStreaming(this, new StreamDataValue(StreamData.StartRefMarkPhase, refmarkPhaseStart));
                                        UpdataUIStreaming(this, new StreamDataValue(StreamData.EndRefMarkPhase, refmarkPhaseEnd));
                                    }
                                    else
                                    {
                                        UpdataUIStreaming(this, new StreamDataValue(StreamData.StartRefMarkPhase, refmarkPhaseEnd));
                                        UpdataUIStreaming(this, new StreamDataValue(StreamData.EndRefMarkPhase, refmarkPhaseStart));
       
                                    }
                                    gotNewRefmark = false;
                                    // The phases are 4 bit (0..15), the width and centre work in degrees.
                                    int startAngle = refmarkPhaseStart * MinRefMarkSpreadDefault / 16;
                                    int endAngle = refmarkPhaseEnd * MinRefMarkSpreadDefault / 16;
                                    int refmarkWidth = CalculateRMWidth(headDirection, startAngle, endAngle);
                                    refmarkCentreAngle = CalculateRefMarkCentreAngle(headDirection, startAngle, endAngle, refmarkWidth);
                                    // Until this is set, CalculateRefMarkSpread returns 0.
                                    gotFirstValidRefMark = true;
                                    // Update internal state for next time around.
                                    previousRefmarkCentreAngle = refmarkCentreAngle;
                                    previousRefmarkEndAngle = refmarkPhaseEnd;
                                    previousRefmarkStartAngle = refmarkPhaseStart;
                                }

                                break;
                            }
                         case FPGAEEPROMRegisterMap.QuadrantNumberAndRMLedPhasingColour:
                            {
                                headDirection = EncoderDirection.Forwards;
                                // Only bit 7 is used here. If it is set the direction is
                                // Backwards, otherwise Forwards.
                                if ((data[2] & 128) == 128)
                                {
                                    headDirection = EncoderDirection.Backwards;
                                }
                                break;
                            }
                        case FPGAEEPROMRegisterMap.ErrorStatus:
                            {
                                UpdataUIStreaming(this, new StreamDataValue(StreamData.ErrorStatus, data[2]));
                                break;
                            }
                   }
                }
                else if (data[0] == ReadVXInputFrameID)
                {
                    // 10-bit value: the low two bits of data[1] become bits 8-9 and data[2] gives
                    // bits 0-7. E.g. 0x02, 0x10 gives 0x210 = 528.
                    upperByte = (data[1] & 3) << 8;
                    lowerByte = data[2];
                    tmpVXADC = upperByte | lowerByte;
                    UpdataUIStreaming(this, new StreamDataValue(StreamData.VXADCvalue, tmpVXADC));
                }
            }
        }

        /// <summary>
        /// Clear postion and Refmark spread (prior to a new measurement).
        /// </summary>
        public void ClearRefMarkSpread()
        {
            // Max 0 and min 360 are inverted bounds, so the next centre angle sets both.
            refmarkSpreadMax = 0;
            refmarkSpreadMin = MinRefMarkSpreadDefault;
            spreadCrosses0_360DegreeRegion = false;
        }

        /// <summary>
        /// Calculate position (centre angle) of the refmark.
        /// </summary>
        /// <param name="position">Position in a percentage (0.5% for no movement)</param>
        public double CalculateRefMarkSpread(out double position)
        {
            position = 0;
            double refmarkSpread = 0.0;
            int deNormalisationShift;
            if (gotFirstValidRefMark)
            {
                // Spread logic has to cope with RefMark spread that crosses 0/360 degrees.
                // For example RefMark spread between 350 and 10 degrees
                // Whilst the refmark remains in this region, adjustments are made to the refmark spread accumulator
                if (spreadCrosses0_360DegreeRegion == true)
                {
                    // In wrap mode max is the lowest angle above 180 and min is the highest below
                    // 180. Widening the arc moves max down and min up.
                    if ((refmarkCentreAngle > 180) && (refmarkCentreAngle < refmarkSpreadMax))
                    {
                        refmarkSpreadMax = refmarkCentreAngle;
                    }
                    else if ((refmarkCentreAngle < 180) && (refmarkCentreAngle > refmarkSpreadMin))
                    {
                        refmarkSpreadMin = refmarkCentreAngle;
                    }
                    // Spread is the arc through 0. E.g. min 10, max 350 gives 360 - 340 = 20.
                    refmarkSpread = MinRefMarkSpreadDefault - (refmarkSpreadMax - refmarkSpreadMin);
                }
                else
                {
                    // A jump of 180 or more above a low max means the centres straddle 0/360. The
                    // old max becomes min, e.g. max 10 then centre 350 gives min 10, max 350.
                    if ((refmarkSpreadMax < 180) && (refmarkCentreAngle >= (refmarkSpreadMax + 180)))
                    {
                        spreadCrosses0_360DegreeRegion = true;
                        refmarkSpreadMin = refmarkSpreadMax;
                        refmarkSpreadMax = refmarkCentreAngle;
                    }
                    // Mirror case, where a centre 180 or more below a high max starts wrap mode.
                    if ((refmarkSpreadMax > 180) && (refmarkCentreAngle <= (refmarkSpreadMax - 180)))
                    {
                        spreadCrosses0_360DegreeRegion = true;
                        refmarkSpreadMax = refmarkSpreadMin;
                        refmarkSpreadMin = refmarkCentreAngle;
                    }
                    // Wrap mode may have started in this call, so it is checked again rather than
                    // reusing the earlier test.
                    if (spreadCrosses0_360DegreeRegion == true)
                    {
                        refmarkSpread = MinRefMarkSpreadDefault - (refmarkSpreadMax - refmarkSpreadMin);
                    }
                    else
                    {
                        if (refmarkCentreAngle >= refmarkSpreadMax)
                        {
                            refmarkSpreadMax = refmarkCentreAngle;
                        }
                        if (refmarkCentreAngle <= refmarkSpreadMin)
                        {
                            refmarkSpreadMin = refmarkCentreAngle;
                        }
                        refmarkSpread = refmarkSpreadMax - refmarkSpreadMin;
                        if (refmarkSpread != 0)
                        {
                            // E.g. min 100, max 140, centre 110 gives 0.25.
                            position = (float)(refmarkCentreAngle - refmarkSpreadMin) / (refmarkSpread);
                        }
                        else
                        {
                            // A single distinct angle has no spread, so the midpoint is reported.
                            position = (float)0.5;
                        }
                    }
                }
                if (spreadCrosses0_360DegreeRegion)
                {
                    int normalisedRefmarkSpreadMin;
                    int normalisedRefmarkCentreAngle;
                    deNormalisationShift = 0;
                    normalisedRefmarkSpreadMin = 0;
                    normalisedRefmarkCentreAngle = 0;


                    // Shifts so max maps to 360. E.g. max 350, min 10, centre 355: shift 10 gives
                    // min 20 and centre 365 % 360 = 5, so position is (20 - 5) / 20 = 0.75.
                    deNormalisationShift = MinRefMarkSpreadDefault - refmarkSpreadMax;

                    normalisedRefmarkSpreadMin = refmarkSpreadMin + deNormalisationShift;
                    normalisedRefmarkCentreAngle = refmarkCentreAngle + deNormalisationShift;
                    position = (float)(normalisedRefmarkSpreadMin - (normalisedRefmarkCentreAngle % MinRefMarkSpreadDefault)) / refmarkSpread;
                }
            }
            return refmarkSpread;
        }
        
        // Sets the fpga to send register contents over the serial comm link.
        private bool ReadFPGARegiseterStreamCommand(byte FPGARegister)
        {
            bool success = false;
            bool success1 = false;
            // Create Lin command and frame.
            byte[] command;


            // The register index is scaled into the LIN data byte. DecodeStreamData divides by the
            // same factor.
            byte data = (byte)(FPGARegister * FPGARegisterMultiplier);
            command = CreateWriteLinCommand(ReadFPGARegisterFrameID, data);
            command = linBus.CreateWriteLinFrame(command);
            success = streamLoader.LoadStreamingCommand(command);
            // The read frame is only queued after the register-select write is accepted, so no
            // read is loaded without its select.
            if (success == true)
            {
                // Create Lin command and frame used to read encoder head register.
                command = CreateReadLinCommand(GetRequestedFPGADataFrameID, (byte)LinDataFieldLength.ThreeByte);
                command = linBus.CreateReadLinFrame(command);

                // Load the streaming command.
                success1 = streamLoader.LoadStreamingCommand(command);
            }
            return (success == true && success1 == true);
        }

        // Calculate the reference mark width.
        private int CalculateRMWidth(EncoderDirection direction, int startAngle, int endAngle)
        {
            int refmarkWidth = 0;
            int local_startAngle = startAngle;
            int local_endAngle = endAngle;

            // Swap start angle and end angle when moving forward.
            if (direction == EncoderDirection.Forwards)
            {
                local_startAngle = endAngle;
                local_endAngle = startAngle;
            }

            if (local_startAngle < local_endAngle)
            {
                if (local_endAngle < (local_startAngle + 180))
                {
                    refmarkWidth = MinRefMarkSpreadDefault + (local_endAngle - local_startAngle);
                }
                else
                {
                    refmarkWidth = local_endAngle - local_startAngle;
                }
            }
            else
            {
                if (local_endAngle < (local_startAngle - 180))
                {
                    refmarkWidth = MinRefMarkSpreadDefault + ((MinRefMarkSpreadDefault - local_startAngle) + local_endAngle);
                }
                else
                {
                    refmarkWidth = MinRefMarkSpreadDefault - (local_startAngle - local_endAngle);
                }
            }

            return (refmarkWidth);
        }

        // Calculate the centre angle of the reference mark.
        private int CalculateRefMarkCentreAngle(EncoderDirection direction, int startAngle, int endAngle, int rmWidth)
        {
            int centreAngle = 0;

            // if reverse, add half the width to the start, otherwise add it to the end.
            if (direction == EncoderDirection.Backwards)
            {
                // E.g. start 112, width 383 gives 112 + 191 = 303.
                centreAngle = (startAngle + rmWidth / 2) % MinRefMarkSpreadDefault;
            }
            else
            {
                centreAngle = (endAngle + rmWidth / 2) % MinRefMarkSpreadDefault;
            }

            return (centreAngle);
        }
    }
}
