namespace TalneNex.GenericGpio;

/// <summary>
/// Number holds one bit per pin, with bit 0 on the first configured pin.
/// </summary>
public record GenericGpioModuleData(uint Number, bool AutoWrite, int AutoWriteMaxRate, int AutoReadRate);
