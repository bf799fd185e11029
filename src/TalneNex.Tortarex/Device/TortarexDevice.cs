using System.Diagnostics;
using TalneNex.Core.Services;
using TalneNex.Core.Utils;

namespace TalneNex.Tortarex.Device;

/// <summary>
/// The AD7124-8 over SPI. Each access is one transfer: the communications byte (bit 6 set to read,
/// the register address in bits 5-0), then the register's bytes, most significant first.
/// </summary>
public class TortarexDevice(ISpiDevice spi) : ITortarexDevice
{
    private const byte ReadBit = 0x40;
    private const byte StatusAddress = 0x00;
    private const byte AdcControlAddress = 0x01;
    private const byte DataAddress = 0x02;
    private const byte IdAddress = 0x05;
    private const byte ChannelAddress = 0x09;
    private const byte ConfigurationAddress = 0x19;
    private const byte FilterAddress = 0x21;
    private const byte OffsetAddress = 0x29;
    private const byte GainAddress = 0x31;

    private const uint ContinuousMode = 0;
    private const uint StandbyMode = 2;

    /// <summary>
    /// Longer than the slowest conversion: FS 2047 with a fast settling filter in low or mid power
    /// mode takes about 9.4 s.
    /// </summary>
    private static readonly TimeSpan ReadyTimeout = TimeSpan.FromSeconds(15);

    private readonly GainRegister[] _gains = new GainRegister[8];

    /// <summary>
    /// The channels and setups written since the last reset, to turn a code into volts.
    /// </summary>
    private readonly ChannelRegister[] _channels = new ChannelRegister[16];
    private readonly ConfigurationRegister[] _configurations = Enumerable.Repeat(new ConfigurationRegister(), 8).ToArray();

    private PowerModes _powerMode;

    public IReadOnlyList<GainRegister> Gains => _gains;

    public void Initialize(PowerModes powerMode)
    {
        WriteReset();
        _powerMode = powerMode;
        // Standby until the conversions start: offsets and gains are written only in standby.
        WriteRegister(AdcControlAddress, AdcControl(StandbyMode), 2);
    }

    public void Reset()
    {
        WriteReset();
        for (var i = 0; i < _gains.Length; i++)
            _gains[i] = new GainRegister(ReadRegister((byte)(GainAddress + i), 3));
    }

    public bool TryReset()
    {
        try
        {
            Reset();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void SetChannel(byte number, ChannelRegister register)
    {
        WriteRegister((byte)(ChannelAddress + number), register.Register, 2);
        _channels[number] = register;
    }

    public void SetConfiguration(byte number, ConfigurationRegister register)
    {
        WriteRegister((byte)(ConfigurationAddress + number), register.Register, 2);
        _configurations[number] = register;
    }

    public void SetFilter(byte number, FilterRegister register) =>
        WriteRegister((byte)(FilterAddress + number), register.Register, 3);

    public void SetOffset(byte number, OffsetRegister register) =>
        WriteRegister((byte)(OffsetAddress + number), register.Register, 3);

    public void SetGain(byte number, GainRegister register) =>
        WriteRegister((byte)(GainAddress + number), register.Register, 3);

    public byte GetId() => (byte)ReadRegister(IdAddress, 1);

    public IEnumerable<(uint Code, double Value, StatusRegister Status)> GetContinuousData(CancellationToken cancellationToken)
    {
        WriteRegister(AdcControlAddress, AdcControl(ContinuousMode), 2);

        while (!cancellationToken.IsCancellationRequested)
        {
            WaitForReady(cancellationToken).ThrowIfFail();
            if (cancellationToken.IsCancellationRequested)
                yield break;

            // DATA_STATUS is set, so the 24 data bits are followed by the conversion's STATUS byte.
            var data = ReadRegister(DataAddress, 4);
            var code = data >> 8;
            var status = new StatusRegister((byte)data);
            yield return (code, ToVolts(code, status.ActiveChannel), status);
        }
    }

    /// <summary>
    /// ADC_CONTROL: DATA_STATUS (bit 10) set, REF_EN (bit 8) when a setup uses the internal
    /// reference, POWER_MODE in bits 7-6, MODE in bits 5-2, internal clock.
    /// </summary>
    private uint AdcControl(uint mode)
    {
        uint value = 0;
        BinaryUtils.SetBit(ref value, 10, true);
        BinaryUtils.SetBit(ref value, 8, _configurations.Any(c => c.RefSel == RefSel.InternalRef));
        BinaryUtils.SetBits(ref value, 6, 2, (uint)_powerMode);
        BinaryUtils.SetBits(ref value, 2, 4, mode);
        return value;
    }

    /// <summary>
    /// Polls STATUS until RDY goes low; a cancellation ends the wait too.
    /// </summary>
    private OperationResults WaitForReady(CancellationToken cancellationToken)
    {
        var stopwatch = Stopwatch.StartNew();
        while (!new StatusRegister((byte)ReadRegister(StatusAddress, 1)).Ready && !cancellationToken.IsCancellationRequested)
        {
            if (stopwatch.Elapsed > ReadyTimeout)
                return OperationResults.Timeout;
            Thread.Sleep(1);
        }

        return OperationResults.Success;
    }

    /// <summary>
    /// The program holds no reference voltages, so REFIN1, REFIN2 and the internal reference are
    /// taken as 2.5 V and AVDD as 3.3 V.
    /// </summary>
    private double ToVolts(uint code, byte channel)
    {
        var configuration = _configurations[_channels[channel].Setup];
        var reference = configuration.RefSel == RefSel.Avdd ? 3.3 : 2.5;
        var gain = 1 << (int)configuration.Pga;

        // Bipolar codes are offset binary around 0x800000; unipolar codes run from 0 to 0xFFFFFF.
        return configuration.Bipolar
            ? ((double)code / 0x800000 - 1) * reference / gain
            : (double)code / 0x1000000 * reference / gain;
    }

    /// <summary>
    /// 64 ones reset the chip; its registers then hold their reset values.
    /// </summary>
    private void WriteReset()
    {
        spi.Write([0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF]);
        Thread.Sleep(1);
        Array.Clear(_channels);
        Array.Fill(_configurations, new ConfigurationRegister());
    }

    private void WriteRegister(byte address, uint value, int size) =>
        spi.Write([address, .. BinaryUtils.GetBytes(value)[(4 - size)..]]);

    private uint ReadRegister(byte address, int size)
    {
        var write = new byte[size + 1];
        var read = new byte[size + 1];
        write[0] = (byte)(ReadBit | address);
        spi.TransferFullDuplex(write, read);

        uint value = 0;
        foreach (var b in read[1..])
            value = value << 8 | b;
        return value;
    }
}
