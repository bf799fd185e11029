/*
 * Packs a 32-bit word the same way, with FRAC in bits 0 to 19, flags and small fields above it,
 * and Adr in bits 29 to 31. Setters for enum and small fields cast the value through byte, so only
 * its low eight bits reach BinaryUtils.
 */
using TalneNex.Core.Utils;

namespace TalneNex.MN075.Device;

public struct Register1 : IRegister
{
    private uint _register;

    /// <summary>
    /// Gives Adr the value 1; assigning zero to Res and Res2 keeps those fields at zero, matching
    /// the cleared word.
    /// </summary>
    public Register1()
    {
        _register = 0;
        Adr = 1;
        Res = 0;
        Res2 = 0;
    }

    /// <summary>
    /// Takes a raw word unchanged, so Adr comes from its top bits rather than being forced to 1.
    /// </summary>
    public Register1(uint register)
    {
        _register = register;
    }

    public uint Res
    {
        get => BinaryUtils.GetBits(_register, 27, 2);
        set => BinaryUtils.SetBits(ref _register, 27, 2, (uint)(byte)value);
    }
    public bool ENO3
    {
        get => BinaryUtils.GetBit(_register, 26);
        set => BinaryUtils.SetBit(ref _register, 26, value);
    }

    public uint Res2
    {
        get => BinaryUtils.GetBits(_register, 24, 2);
        set => BinaryUtils.SetBits(ref _register, 24, 2, (uint)(byte)value);
    }
    public bool ENO2
    {
        get => BinaryUtils.GetBit(_register, 23);
        set => BinaryUtils.SetBit(ref _register, 23, value);
    }

    public CUR CUR
    {
        get => (CUR)(byte)BinaryUtils.GetBits(_register, 21, 2);
        set => BinaryUtils.SetBits(ref _register, 21, 2, (uint)(byte)value);
    }

    public bool ENO0
    {
        get => BinaryUtils.GetBit(_register, 20);
        set => BinaryUtils.SetBit(ref _register, 20, value);
    }

    public uint FRAC
    {
        get => BinaryUtils.GetBits(_register, 0, 20);
        set => BinaryUtils.SetBits(ref _register, 0, 20, value);
    }


    public uint Adr
    {
        get => BinaryUtils.GetBits(_register, 29, 3);
        set => BinaryUtils.SetBits(ref _register, 29, 3, (uint)(byte)value);
    }

    public uint Register => _register;

    public byte[] GetBytes() => BinaryUtils.GetBytes(_register);

    public static readonly Register1 Default = new();
}
