/*
 * Defines the byte codes the LIN frames carry: register addresses, hardware and firmware variant
 * codes, signal selectors and setting values, plus a struct of error-mask flags. Several enums
 * carry System.ComponentModel Description attributes that hold display text for each value.
 * AcidInterface casts these members to bytes when it builds frames and casts masked reply bytes
 * back into them, so each member's value must match the device's code exactly.
 */
using System;
using System.ComponentModel;

namespace Meltazo.Encoders.Swift
{
    #region Acid Enums...

    public enum AGCState
    {
        AGCon = 0x01,
        AGCoff = 0x02
    }

    /// <summary>
    /// Std is 0x02 and the next six members count up implicitly, so HighRes is 3 and Daul_HighRes
    /// is 8. Inserting or reordering a member shifts every value after it. Unknown is pinned at
    /// 0x14 (20), outside that run.
    /// </summary>
    public enum AcidFirmwareVariant
    {
        [Description("Standard")]
        Std = 0x02,
        [Description("High Resolution")]
        HighRes,
        [Description("DPI 12000")]
        DPI12000,
        [Description("Dual Output")]
        DOP,
        [Description("Dual Output, High Res")]
        DOP_HighRes,
        [Description("Dual Resolution")]
        Daul_Res,
        [Description("Dual Resolution, High Res")]
        Daul_HighRes,
        [Description("NA")]
        Unknown = 0x14
    }

    /// <summary>
    /// DiffE, Dual_Res and DOP are single bits (0x01, 0x02, 0x04), while Unknown uses 0x14 like the
    /// other Unknown members.
    /// </summary>
    public enum AcidHardwareVariant
    {
        [Description("Standard")]
        Std = 0x00,
        [Description("E+/E")]
        DiffE = 0x01,
        [Description("Dual Resolution")]
        Dual_Res = 0x02,
        [Description("Dual Output")]
        DOP = 0x04,
        [Description("NA")]
        Unknown = 0x14
    }

    public enum AcidLimitsPolarity
    {

        [Description("Active High")]
        ActiveHigh = 0x00,
        [Description("Active Low")]
        ActiveLow = 0x01
    }

    /// <summary>
    /// Single is 1 and Dual is 0, the reverse of the declaration order.
    /// </summary>
    public enum AcidLimitConfiguration
    {
        Single = 0x01,
        Dual = 0X00
    }

    public enum DeviceType
    {
        REE = 0x00,
        REF = 0x01,
        Tonic = 0x02,
        Unknown = 0x14
    }

    public enum EepromSecurityFlag
    {
        Locked = 0x00,
        Unlocked = 0x01
    }

    public enum EncoderDirection
    {
        Backwards = 0x00,
        Forwards = 0x01,
    }

    public enum ErrorLineConfiguration
    {
        [Description("Line Driven")]
        LineDriven = 0x00,
        [Description("3 State")]
        TriState = 0x01,
    }

    /// <summary>
    /// Holds seven independent booleans, one per error source, with no bit positions defined here.
    /// </summary>
    public struct ErrorMask
    {
        public bool Errors;
        public bool Aoc;
        public bool ReferenceMarkError;
        public bool HighSignal;
        public bool LowSignal;
        public bool Overspeed;
        public bool QuadratureError;
    }

    /// <summary>
    /// FPGA registers occupy 0x00 to 0x2A, with nothing assigned between 0x10 and 0x1E, and ARM
    /// registers start at 0x40. GetEEPROMSecurityFlag reads SecurityFlag together with
    /// MemoryArea.EEPROM, so an address is paired with a memory area when it is read.
    /// </summary>
    public enum FPGAEEPROMRegisterMap
    {
        //FPGA Registers
        RegistersInitialised = 0x00,
        GeneralRegisterTwo = 0x01,
        ErrorMask = 0x02,
        RetimeRate = 0x03,
        FortyFiveDegreeMarkerMSB = 0x04,
        WideReferenceMarkerMarkMSB = 0x05,
        GeneralRegisterThree = 0x06,
        StepSizeMSB = 0x07,
        StepSizeMiddle = 0x08,
        BoundaryMSB = 0x09,
        BoundaryMiddle = 0x0A,
        StepSizeAndBoundryLSB = 0x0B,
        V1Offset = 0x0C,
        V2Offset = 0x0D,
        SignalCorrection = 0x0E,
        FPGACommands = 0x0F,
        HardwareTypes = 0x1F,
        FPGAVariantNumberDeviceType = 0x20,
        FPGAFirmwareNumber = 0x21,
        ErrorStatus = 0x22,
        QuadrantNumberAndRMLedPhasingColour = 0x23,
        CordicAngleMSB = 0x24,
        CordicRadiusMSB = 0x25,
        CordicAngleAndRadiusLSBs = 0x26,
        V1ADCDataLSB = 0x27,
        V2ADCDataLSB = 0x28,
        V1ADCV2ADCMSB = 0x29,
        StartThenEndOfRefMarkPhasing = 0x2a,

        //ARM Registers
        AdcError = 0x40,
        SecurityFlag = 0x41
    }

    /// <summary>
    /// Each member's value equals its factor, so casting to int gives the multiplier directly; for
    /// example, (int)x340 is 340. Unknown is 100000, above every listed factor.
    /// </summary>
    public enum InterpolationFactor
    {
        x4096 = 4096,
        x4000 = 4000,
        x2048 = 2048,
        x2000 = 2000,
        x1024 = 1024,
        x1000 = 1000,
        x800 = 800,
        x512 = 512,
        x500 = 500,
        x400 = 400,
        x340 = 340,
        x256 = 256,
        x200 = 200,
        x128 = 128,
        x100 = 100,
        x80 = 80,
        x64 = 64,
        x40 = 40,
        x32 = 32,
        x20 = 20,
        x16 = 16,
        x8 = 8,
        x4 = 4,
        x0 = 0,
        Unknown = 100000
    }

    public enum LinDataFieldLength
    {
        TwoByte = 0x02,
        ThreeByte = 0x03,
        SevenByte = 0x07
    }

    public enum MemoryArea
    {
        FGPA = 0x00,
        EEPROM = 0x01
    }

    public enum ReferenceMarkStyle
    {
        Standard = 0x00,
        Wide = 0x01
    }

    /// <summary>
    /// As with InterpolationFactor, each value equals the named rate, and Unknown is 100, above
    /// every listed rate.
    /// </summary>
    public enum RetimeRate
    {
        x50 = 50,
        x40 = 40,
        x25 = 25,
        x20 = 20,
        x14 = 14,
        x12 = 12,
        x10 = 10,
        x8 = 8,
        x6 = 6,
        x5 = 5,
        x4 = 4,
        x3 = 3,
        x2 = 2,
        x1 = 1,
        x0 = 0,
        Unknown = 100
    }

    public enum TonicCal_AGC
    {
        ToggleAGCLine = 0x01,
        ToggleCalLine = 0x02
    }

    /// <summary>
    /// Each member is a distinct single bit from 0x01 to 0x80, so all eight fit in one byte.
    /// </summary>
    public enum TonicCalibrationSettings
    {
        EnableSWI = 0x01,
        DisableSWI = 0x02,
        CalibrationPhaseOne = 0x04,
        CalibrationPhaseTwo = 0x08,
        CalibrationPhaseThree = 0x10,
        CalibrationIndicatorOn = 0x20,
        CalibrationIndicatorOff = 0x40,
        RestoreCalibrationIndicator = 0x80
    }

    /// <summary>
    /// Selectors run contiguously from 0x00 to 0x1C with no gaps.
    /// </summary>
    public enum VxSignal
    {
        Green = 0x00,
        APH = 0x01,
        BPH = 0x02,
        CPH = 0x03,
        DPH = 0x04,
        COS2VPP = 0x05,
        SIN2VPP = 0x06,
        VCOFF = 0x07,
        VSOFF = 0x08,
        JPH=0x09,
        KPH=0x0A,
        LPH=0x0B,
        MPH=0x0C,
        SUM = 0x0D,
        DIFF= 0x0E,
        VGOff = 0x0F,
        VDOff = 0x10,
        VGT = 0x11,
        VUP = 0x12,
        VLO = 0x13,
        VSUT = 0x14,
        VSLT = 0x15,
        VPKT = 0x16,
        IRED = 0x17,
        VIRED = 0x18,
        Vmid = 0x19,
        BiasDividedByFour = 0x1A,
        VSSA = 0x1B,
        VDDA = 0x1C,
    }

    /// <summary>
    /// Enabled is 0 and Disabled is 1, so a zero byte means interpolation is on.
    /// </summary>
    public enum X4Interpolation
    {
        Enabled = 0x00,
        Disabled = 0x01
    }

    #endregion
}
