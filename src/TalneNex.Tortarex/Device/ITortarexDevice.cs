namespace TalneNex.Tortarex.Device;

/// <summary>
/// The AD7124-8: registers written by index, the id, and conversions read in continuous mode.
/// </summary>
public interface ITortarexDevice
{
    /// <summary>
    /// GAIN_0 to GAIN_7 as the chip held them after the last Reset.
    /// </summary>
    IReadOnlyList<GainRegister> Gains { get; }

    /// <summary>
    /// Resets the chip and puts it in standby with the power mode and a status byte after each
    /// conversion.
    /// </summary>
    void Initialize(PowerModes powerMode);

    void Reset();

    /// <summary>
    /// Reset that returns false instead of throwing.
    /// </summary>
    bool TryReset();

    void SetChannel(byte number, ChannelRegister register);
    void SetConfiguration(byte number, ConfigurationRegister register);
    void SetFilter(byte number, FilterRegister register);
    void SetOffset(byte number, OffsetRegister register);
    void SetGain(byte number, GainRegister register);

    byte GetId();

    /// <summary>
    /// Starts continuous conversion and yields each result (the code, its value in volts, and the
    /// status naming its channel) until cancelled.
    /// </summary>
    IEnumerable<(uint Code, double Value, StatusRegister Status)> GetContinuousData(CancellationToken cancellationToken);
}
