using TalneNex.Core.Utils;

namespace TalneNex.Tortarex.Device;

/// <summary>
/// CHANNEL_n (16 bits): Enable in bit 15, Setup in bits 14-12, AINP in bits 9-5, AINM in bits 4-0.
/// </summary>
public struct ChannelRegister
{
    private uint _register;

    public bool Enable
    {
        get => BinaryUtils.GetBit(_register, 15);
        set => BinaryUtils.SetBit(ref _register, 15, value);
    }

    public byte Setup
    {
        get => (byte)BinaryUtils.GetBits(_register, 12, 3);
        set => BinaryUtils.SetBits(ref _register, 12, 3, value);
    }

    public Ain AinP
    {
        get => (Ain)BinaryUtils.GetBits(_register, 5, 5);
        set => BinaryUtils.SetBits(ref _register, 5, 5, (uint)value);
    }

    public Ain AinM
    {
        get => (Ain)BinaryUtils.GetBits(_register, 0, 5);
        set => BinaryUtils.SetBits(ref _register, 0, 5, (uint)value);
    }

    public uint Register => _register;
}

/// <summary>
/// CONFIG_n (16 bits): Bipolar in bit 11, Burnout in bits 10-9, REF_BUFP in bit 8, REF_BUFM in bit 7,
/// AIN_BUFP in bit 6, AIN_BUFM in bit 5, REF_SEL in bits 4-3, PGA in bits 2-0.
/// </summary>
public struct ConfigurationRegister
{
    private uint _register;

    /// <summary>
    /// The chip's reset value 0x0860: bipolar, input buffers on, REFIN1, gain 1.
    /// </summary>
    public ConfigurationRegister() => _register = 0x0860;

    public bool Bipolar
    {
        get => BinaryUtils.GetBit(_register, 11);
        set => BinaryUtils.SetBit(ref _register, 11, value);
    }

    public BurnoutCurrent Burnout
    {
        get => (BurnoutCurrent)BinaryUtils.GetBits(_register, 9, 2);
        set => BinaryUtils.SetBits(ref _register, 9, 2, (uint)value);
    }

    public bool RefBufp
    {
        get => BinaryUtils.GetBit(_register, 8);
        set => BinaryUtils.SetBit(ref _register, 8, value);
    }

    public bool RefBufm
    {
        get => BinaryUtils.GetBit(_register, 7);
        set => BinaryUtils.SetBit(ref _register, 7, value);
    }

    public bool AinBufp
    {
        get => BinaryUtils.GetBit(_register, 6);
        set => BinaryUtils.SetBit(ref _register, 6, value);
    }

    public bool AinBufm
    {
        get => BinaryUtils.GetBit(_register, 5);
        set => BinaryUtils.SetBit(ref _register, 5, value);
    }

    public RefSel RefSel
    {
        get => (RefSel)BinaryUtils.GetBits(_register, 3, 2);
        set => BinaryUtils.SetBits(ref _register, 3, 2, (uint)value);
    }

    public Pga Pga
    {
        get => (Pga)BinaryUtils.GetBits(_register, 0, 3);
        set => BinaryUtils.SetBits(ref _register, 0, 3, (uint)value);
    }

    public uint Register => _register;
}

/// <summary>
/// FILTER_n (24 bits): FILTER in bits 23-21, REJ60 in bit 20, POST_FILTER in bits 19-17,
/// SINGLE_CYCLE in bit 16, FS in bits 10-0.
/// </summary>
public struct FilterRegister
{
    private uint _register;

    public FilterTypes Filter
    {
        get => (FilterTypes)BinaryUtils.GetBits(_register, 21, 3);
        set => BinaryUtils.SetBits(ref _register, 21, 3, (uint)value);
    }

    public bool Rej60
    {
        get => BinaryUtils.GetBit(_register, 20);
        set => BinaryUtils.SetBit(ref _register, 20, value);
    }

    public PostFilterTypes PostFilter
    {
        get => (PostFilterTypes)BinaryUtils.GetBits(_register, 17, 3);
        set => BinaryUtils.SetBits(ref _register, 17, 3, (uint)value);
    }

    public bool SingleCycle
    {
        get => BinaryUtils.GetBit(_register, 16);
        set => BinaryUtils.SetBit(ref _register, 16, value);
    }

    public ushort Fs
    {
        get => (ushort)BinaryUtils.GetBits(_register, 0, 11);
        set => BinaryUtils.SetBits(ref _register, 0, 11, value);
    }

    public uint Register => _register;
}

/// <summary>
/// OFFSET_n (24 bits).
/// </summary>
public readonly struct OffsetRegister(uint register)
{
    /// <summary>
    /// The chip's reset value, 0x800000.
    /// </summary>
    public static readonly OffsetRegister Default = new(0x800000);

    public uint Register { get; } = register;
}

/// <summary>
/// GAIN_n (24 bits).
/// </summary>
public readonly struct GainRegister(uint register)
{
    /// <summary>
    /// Lies outside the 24-bit range, so it marks a gain that is left as the chip has it.
    /// </summary>
    public static readonly GainRegister Undefined = new(uint.MaxValue);

    public uint Register { get; } = register;
}

/// <summary>
/// STATUS (8 bits): RDY in bit 7 (low when new data is ready), CH_ACTIVE in bits 3-0.
/// </summary>
public readonly struct StatusRegister(byte register)
{
    public bool Ready => !BinaryUtils.GetBit(register, 7);

    public byte ActiveChannel => (byte)BinaryUtils.GetBits(register, 0, 4);
}
