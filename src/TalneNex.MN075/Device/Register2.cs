/*
 * Wraps a 32-bit word split into MOD in bits 0 to 19, BR in 20 to 23, AR in 24 to 28 and Adr in 29
 * to 31. Its default sets Adr to 2, AR to 25 and BR to 1.
 */
using TalneNex.Core.Utils;

namespace TalneNex.MN075.Device;

public struct Register2 : IRegister
{
    private uint _register;

    public Register2()
    {
        _register = 0;
        Adr = 2;
        // 25 fits the 5-bit AR field, whose range is 0 to 31, and 1 fits the 4-bit BR field.
        AR = 25;
        BR = 1;
    }

    public Register2(uint register)
    {
        _register = register;
    }

    public uint AR
    {
        get => BinaryUtils.GetBits(_register, 24, 5);
        set => BinaryUtils.SetBits(ref _register, 24, 5, value);
    }
    public uint BR
    {
        get => BinaryUtils.GetBits(_register, 20, 4);
        set => BinaryUtils.SetBits(ref _register, 20, 4, value);
    }

    public uint MOD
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

    public static readonly Register2 Default = new();
}
