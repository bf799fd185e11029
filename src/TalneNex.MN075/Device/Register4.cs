/*
 * Maps a 32-bit word into R in bits 0 to 13, the single-bit flags RDR, DIV2, DBL and GPO4, CP in
 * 18 to 20, PFD in 21 to 22, XO in 23 to 27, PD at bit 28 and Adr in 29 to 31. Default
 * construction sets Adr to 4 and clears GPO4.
 */
using TalneNex.Core.Utils;

namespace TalneNex.MN075.Device;

public struct Register4 : IRegister
{
    private uint _register;

    /// <summary>
    /// default(Register4) skips this constructor, so only new() or Default gives Adr the value 4.
    /// </summary>
    public Register4()
    {
        _register = 0;
        Adr = 4;
        GPO4 = 0;
    }

    public Register4(uint register)
    {
        _register = register;
    }

    public bool PD
    {
        get => BinaryUtils.GetBit(_register, 28);
        set => BinaryUtils.SetBit(ref _register, 28, value);
    }
    public uint XO
    {
        get => BinaryUtils.GetBits(_register, 23, 5);
        // The value is cast through byte, so anything above 255 loses its high bits before
        // reaching the 5-bit field.
        set => BinaryUtils.SetBits(ref _register, 23, 5, (uint)(byte)value);
    }

    public PFD PFD
    {
        get => (PFD)(byte)BinaryUtils.GetBits(_register, 21, 2);
        set => BinaryUtils.SetBits(ref _register, 21, 2, (uint)(byte)value);
    }

    public uint CP
    {
        get => BinaryUtils.GetBits(_register, 18, 3);
        set => BinaryUtils.SetBits(ref _register, 18, 3, (uint)(byte)value);
    }

    public uint GPO4
    {
        get => BinaryUtils.GetBits(_register, 17, 1);
        set => BinaryUtils.SetBits(ref _register, 17, 1, (uint)(byte)value);
    }

    public bool DBL
    {
        get => BinaryUtils.GetBit(_register, 16);
        set => BinaryUtils.SetBit(ref _register, 16, value);
    }
    public bool DIV2
    {
        get => BinaryUtils.GetBit(_register, 15);
        set => BinaryUtils.SetBit(ref _register, 15, value);
    }
    public bool RDR
    {
        get => BinaryUtils.GetBit(_register, 14);
        set => BinaryUtils.SetBit(ref _register, 14, value);
    }
    public uint R
    {
        get => BinaryUtils.GetBits(_register, 0, 14);
        // R is 14 bits wide, holding 0 to 16383, and receives the uint without a byte cast.
        set => BinaryUtils.SetBits(ref _register, 0, 14, value);
    }

    public uint Adr
    {
        get => BinaryUtils.GetBits(_register, 29, 3);
        set => BinaryUtils.SetBits(ref _register, 29, 3, (uint)(byte)value);
    }

    public uint Register => _register;

    public byte[] GetBytes() => BinaryUtils.GetBytes(_register);

    public static readonly Register4 Default = new();
}
