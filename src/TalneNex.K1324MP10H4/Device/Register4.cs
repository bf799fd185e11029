/*
 * Wraps the register with id 4: LIN_RSEL occupies the seven bits from bit 0, and Res sits at bit
 * 7. The parameterless constructor, and through it Default, starts from a non-zero setting.
 */
using TalneNex.Core.Utils;


namespace TalneNex.K1324MP10H4.Device;

public struct Register4 : IRegister
{
    private readonly uint _id;
    private uint _register;

    public Register4()
    {
        _register = 0;
        _id = 0x004;
        // Because of this default, Default.Register equals 10 (0x0A) with Res clear. The uint
        // constructor skips this default and stores the given value unchanged.
        LIN_RSEL = 10;
        Res = 0;
    }

    public Register4(uint register)
    {
        _id = 0x004;
        _register = register;
    }

    public uint LIN_RSEL
    {
        get => BinaryUtils.GetBits(_register, 0, 7);
        set => BinaryUtils.SetBits(ref _register, 0, 7, value);
    }

    public uint Res
    {
        get => BinaryUtils.GetBits(_register, 7, 1);
        set => BinaryUtils.SetBits(ref _register, 7, 1, value);
    }    

    public uint Register => _register;
    public byte[] GetBytes() => BinaryUtils.GetBytes(_register);

    public byte[] GetId() => BinaryUtils.GetBytes(_id);

    public static readonly Register4 Default = new Register4();
}
