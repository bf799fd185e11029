using System.ComponentModel;

namespace TalneNex.Tortarex.Device;

/// <summary>
/// AINP/AINM input codes of a CHANNEL register (5 bits).
/// </summary>
public enum Ain : byte
{
    [Description("AIN0")] Ain0 = 0,
    [Description("AIN1")] Ain1 = 1,
    [Description("AIN2")] Ain2 = 2,
    [Description("AIN3")] Ain3 = 3,
    [Description("AIN4")] Ain4 = 4,
    [Description("AIN5")] Ain5 = 5,
    [Description("AIN6")] Ain6 = 6,
    [Description("AIN7")] Ain7 = 7,
    [Description("AIN8")] Ain8 = 8,
    [Description("AIN9")] Ain9 = 9,
    [Description("AIN10")] Ain10 = 10,
    [Description("AIN11")] Ain11 = 11,
    [Description("AIN12")] Ain12 = 12,
    [Description("AIN13")] Ain13 = 13,
    [Description("AIN14")] Ain14 = 14,
    [Description("AIN15")] Ain15 = 15,
    [Description("Temperature sensor")] TemperatureSensor = 16,
    [Description("AVSS")] Avss = 17,
    [Description("Internal reference")] InternalReference = 18,
    [Description("DGND")] Dgnd = 19,
    [Description("(AVDD − AVSS)/6+")] AvddAvssDiv6P = 20,
    [Description("(AVDD − AVSS)/6−")] AvddAvssDiv6M = 21,
    [Description("(IOVDD − DGND)/6+")] IovddDgndDiv6P = 22,
    [Description("(IOVDD − DGND)/6−")] IovddDgndDiv6M = 23,
    [Description("(ALDO − AVSS)/6+")] AldoAvssDiv6P = 24,
    [Description("(ALDO − AVSS)/6−")] AldoAvssDiv6M = 25,
    [Description("(DLDO − DGND)/6+")] DldoDgndDiv6P = 26,
    [Description("(DLDO − DGND)/6−")] DldoDgndDiv6M = 27,
    [Description("V_20mV_P")] V20mVP = 28,
    [Description("V_20mV_M")] V20mVM = 29
}

/// <summary>
/// Burnout current sources of a CONFIG register (2 bits).
/// </summary>
public enum BurnoutCurrent : byte
{
    [Description("Off")] BurnoutOff = 0,
    [Description("0.5 µA")] Burnout500nA = 1,
    [Description("2 µA")] Burnout2uA = 2,
    [Description("4 µA")] Burnout4uA = 3
}

/// <summary>
/// Reference source of a CONFIG register (2 bits).
/// </summary>
public enum RefSel : byte
{
    [Description("REFIN1(+)/REFIN1(−)")] RefIn1 = 0,
    [Description("REFIN2(+)/REFIN2(−)")] RefIn2 = 1,
    [Description("Internal reference")] InternalRef = 2,
    [Description("AVDD")] Avdd = 3
}

/// <summary>
/// PGA gain of a CONFIG register (3 bits): the gain is 2 to the power of the code.
/// </summary>
public enum Pga : byte
{
    [Description("1")] Pga1 = 0,
    [Description("2")] Pga2 = 1,
    [Description("4")] Pga4 = 2,
    [Description("8")] Pga8 = 3,
    [Description("16")] Pga16 = 4,
    [Description("32")] Pga32 = 5,
    [Description("64")] Pga64 = 6,
    [Description("128")] Pga128 = 7
}

/// <summary>
/// FILTER field of a FILTER register (3 bits); the codes left out are reserved.
/// </summary>
public enum FilterTypes : byte
{
    [Description("Sinc4")] Sinc4Filter = 0,
    [Description("Sinc3")] Sinc3Filter = 2,
    [Description("Fast settling (sinc4 + sinc1)")] FastSettlingSinc4Filter = 4,
    [Description("Fast settling (sinc3 + sinc1)")] FastSettlingSinc3Filter = 5,
    [Description("Post filter")] PostFilter = 7
}

/// <summary>
/// POST_FILTER field of a FILTER register (3 bits); the codes left out are reserved.
/// </summary>
public enum PostFilterTypes : byte
{
    [Description("27.27 SPS, 47 dB")] Db47PostFilter = 2,
    [Description("25 SPS, 62 dB")] Db62PostFilter = 3,
    [Description("20 SPS, 86 dB")] Db86PostFilter = 5,
    [Description("16.67 SPS, 92 dB")] Db92PostFilter = 6
}

/// <summary>
/// POWER_MODE field of the ADC_CONTROL register (2 bits).
/// </summary>
public enum PowerModes : byte
{
    [Description("Low power")] LowPower = 0,
    [Description("Mid power")] MidPower = 1,
    [Description("Full power")] FullPower = 2
}

public enum OperationResults
{
    Success,
    Timeout
}
