/*
 * Exposes thirteen fields of a 32-bit word, from IC in bits 0 to 5 through BD in 14 to 20 and MX
 * in 24 to 27 up to Adr in 29 to 31, with the fields tiling every bit once. Like the other
 * registers, it is built by default with its own address and read back as bytes through
 * BinaryUtils.
 */
using TalneNex.Core.Utils;

namespace TalneNex.MN075.Device;

public struct Register3 : IRegister
{
    private uint _register;

    /// <summary>
    /// Sets only Adr to 3 and Res to 0; default(Register3) would leave Adr at 0 instead.
    /// </summary>
    public Register3()
    {
        _register = 0;
        Adr = 3;
        Res = 0;
    }

    public Register3(uint register)
    {
        _register = register;
    }

    public bool MXE
    {
        get => BinaryUtils.GetBit(_register, 28);
        set => BinaryUtils.SetBit(ref _register, 28, value);
    }
    public MX MX
    {
        get => (MX)(byte)BinaryUtils.GetBits(_register, 24, 4);
        set => BinaryUtils.SetBits(ref _register, 24, 4, (uint)(byte)value);
    }

    public uint Res
    {
        get => BinaryUtils.GetBits(_register, 23, 1);
        set => BinaryUtils.SetBits(ref _register, 23, 1, (uint)(byte)value);
    }
    public bool ABE
    {
        get => BinaryUtils.GetBit(_register, 22);
        set => BinaryUtils.SetBit(ref _register, 22, value);
    }
    public bool ABM
    {
        get => BinaryUtils.GetBit(_register, 21);
        set => BinaryUtils.SetBit(ref _register, 21, value);
    }
    public uint BD
    {
        get => BinaryUtils.GetBits(_register, 14, 7);
        // BD passes the full value without a byte cast, unlike IC and AGC; its 7-bit field holds 0
        // to 127.
        set => BinaryUtils.SetBits(ref _register, 14, 7, value);
    }
    public bool ODM
    {
        get => BinaryUtils.GetBit(_register, 13);
        set => BinaryUtils.SetBit(ref _register, 13, value);
    }


    public OD OD
    {
        get => (OD)(byte)BinaryUtils.GetBits(_register, 10, 3);
        set => BinaryUtils.SetBits(ref _register, 10, 3, (uint)(byte)value);
    }
    public bool AGCA
    {
        get => BinaryUtils.GetBit(_register, 9);
        set => BinaryUtils.SetBit(ref _register, 9, value);
    }
    public bool AGCD
    {
        get => BinaryUtils.GetBit(_register, 8);
        set => BinaryUtils.SetBit(ref _register, 8, value);
    }
    public uint AGC
    {
        get => BinaryUtils.GetBits(_register, 6, 2);
        set => BinaryUtils.SetBits(ref _register, 6, 2, (uint)(byte)value);
    }
    public uint IC
    {
        get => BinaryUtils.GetBits(_register, 0, 6);
        // The value is cast through byte first, so 300 arrives as 44 before the 6-bit field sees
        // it.
        set => BinaryUtils.SetBits(ref _register, 0, 6, (uint)(byte)value);
    }
    public uint Adr
    {
        get => BinaryUtils.GetBits(_register, 29, 3);
        set => BinaryUtils.SetBits(ref _register, 29, 3, (uint)(byte)value);
    }

    public uint Register => _register;

    public byte[] GetBytes() => BinaryUtils.GetBytes(_register);

    public static readonly Register3 Default = new();
}
