/*
 * Wraps the register with id 3 as two four-bit amplitude fields. The order is the reverse of
 * Register2's: AM_Q occupies the low nibble and AM_I the high nibble. A raw value of 0x21
 * therefore reads as AM_Q = 1 and AM_I = 2.
 */
using TalneNex.Core.Utils;


namespace TalneNex.K1324MP10H4.Device;

public struct Register3 : IRegister
{
    private readonly uint _id;
    private uint _register;

    public Register3()
    {
        _register = 0;
        _id = 0x003;
    }

    public Register3(uint register)
    {
        _id = 0x003;
        _register = register;
    }

    public uint AM_Q
    {
        get => BinaryUtils.GetBits(_register, 0, 4);
        set => BinaryUtils.SetBits(ref _register, 0, 4, value);
    }

    public uint AM_I
    {
        get => BinaryUtils.GetBits(_register, 4, 4);
        set => BinaryUtils.SetBits(ref _register, 4, 4, value);
    }    

    public uint Register => _register;
    public byte[] GetBytes() => BinaryUtils.GetBytes(_register);

    public byte[] GetId() => BinaryUtils.GetBytes(_id);

    public static readonly Register3 Default = new Register3();
}
