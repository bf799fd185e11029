/*
 * Register6 keeps its raw value in one uint and exposes bits 0 to 7 as bool flags through
 * BinaryUtils.GetBit and SetBit. The device builds the frame's first byte from GetId and takes the
 * payload byte from GetBytes.
 */
using TalneNex.Core.Utils;


namespace TalneNex.K1324MP10H4.Device;

/// <summary>
/// Eight single-bit flags, with bit 0 being BIAS_SD and bit 7 being PHASE_EXT. There are no
/// reserved bits, so every raw value from 0 to 255 is meaningful. Example: setting CLK_EN and
/// IQ_MODE_EN gives 0x14.
/// </summary>
public struct Register6 : IRegister
{
    private readonly uint _id;
    private uint _register;

    public Register6()
    {
        _register = 0;
        // Id 6 ends up in the high nibble of frame byte 0: 6 << 4 gives 0x60, before the flag and
        // address bits are added.
        _id = 0x006;
    }

    /// <summary>
    /// All bits of the given value are kept, but the device sends only the byte that GetBytes puts
    /// last.
    /// </summary>
    public Register6(uint register)
    {
        _id = 0x006;
        _register = register;
    }

    public bool BIAS_SD
    {
        get => BinaryUtils.GetBit(_register, 0);
        // SetBit writes through ref into this instance, so a setter called on a copy of the struct
        // leaves the original unchanged.
        set => BinaryUtils.SetBit(ref _register, 0, value);
    }

    public bool VDET_SD
    {
        get => BinaryUtils.GetBit(_register, 1);
        set => BinaryUtils.SetBit(ref _register, 1, value);
    }

    public bool CLK_EN
    {
        get => BinaryUtils.GetBit(_register, 2);
        set => BinaryUtils.SetBit(ref _register, 2, value);
    }

    public bool IF_MODE_EN
    {
        get => BinaryUtils.GetBit(_register, 3);
        set => BinaryUtils.SetBit(ref _register, 3, value);
    }

    public bool IQ_MODE_EN
    {
        get => BinaryUtils.GetBit(_register, 4);
        set => BinaryUtils.SetBit(ref _register, 4, value);
    }

    public bool LO_X2_EN
    {
        get => BinaryUtils.GetBit(_register, 5);
        set => BinaryUtils.SetBit(ref _register, 5, value);
    }

    public bool LO_X1_EN
    {
        get => BinaryUtils.GetBit(_register, 6);
        set => BinaryUtils.SetBit(ref _register, 6, value);
    }

    public bool PHASE_EXT
    {
        get => BinaryUtils.GetBit(_register, 7);
        set => BinaryUtils.SetBit(ref _register, 7, value);
    }

    public uint Register => _register;
    public byte[] GetBytes() => BinaryUtils.GetBytes(_register);

    public byte[] GetId() => BinaryUtils.GetBytes(_id);

    /// <summary>
    /// All flags are false here, so the raw value is 0.
    /// </summary>
    public static readonly Register6 Default = new Register6();
}
