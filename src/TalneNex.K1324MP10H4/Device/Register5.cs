/*
 * Wraps the register with id 5: LIN_CSEL is the six bits from bit 0, and Res takes the two bits at
 * 6–7. The parameterless constructor clears both, so Default is zero. The uint constructor stores
 * its argument unchanged, reserved bits included.
 */
using TalneNex.Core.Utils;


namespace TalneNex.K1324MP10H4.Device;

public struct Register5 : IRegister
{
    private readonly uint _id;
    private uint _register;

    public Register5()
    {
        _register = 0;
        _id = 0x005;
        LIN_CSEL = 0;
        Res = 0;
    }

    public Register5(uint register)
    {
        _id = 0x005;
        _register = register;
    }

    public uint LIN_CSEL
    {
        get => BinaryUtils.GetBits(_register, 0, 6);
        set => BinaryUtils.SetBits(ref _register, 0, 6, value);
    }

    public uint Res
    {
        get => BinaryUtils.GetBits(_register, 6, 2);
        set => BinaryUtils.SetBits(ref _register, 6, 2, value);
    }    

    public uint Register => _register;
    public byte[] GetBytes() => BinaryUtils.GetBytes(_register);

    public byte[] GetId() => BinaryUtils.GetBytes(_id);

    public static readonly Register5 Default = new Register5();
}
