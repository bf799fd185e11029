namespace TalneNex.Tortarex.Device;

/// <summary>
/// Stands in for the chip where the module has no bus (Windows): it writes nothing, reports the
/// AD7124-8 id and nominal gains, and gives no conversions until cancelled.
/// </summary>
public class DummyTortarexDevice : ITortarexDevice
{
    public IReadOnlyList<GainRegister> Gains { get; } = Enumerable.Repeat(new GainRegister(0x500000), 8).ToArray();

    public void Initialize(PowerModes powerMode) { }

    public void Reset() { }

    public bool TryReset() => true;

    public void SetChannel(byte number, ChannelRegister register) { }

    public void SetConfiguration(byte number, ConfigurationRegister register) { }

    public void SetFilter(byte number, FilterRegister register) { }

    public void SetOffset(byte number, OffsetRegister register) { }

    public void SetGain(byte number, GainRegister register) { }

    public byte GetId() => 0x14;

    public IEnumerable<(uint Code, double Value, StatusRegister Status)> GetContinuousData(CancellationToken cancellationToken)
    {
        cancellationToken.WaitHandle.WaitOne();
        yield break;
    }
}
