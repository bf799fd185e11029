/*
 * Wraps the raw value of the register with id 0. It holds a seven-bit DCOFF_I field starting at
 * bit 0 and a one-bit Res at bit 7, both accessed through the BinaryUtils bit helpers. GetBytes
 * and GetId hand the value and id to the device for framing.
 */
using TalneNex.Core.Utils;


namespace TalneNex.K1324MP10H4.Device;

public struct Register0 : IRegister
{
    private readonly uint _id;
    private uint _register;

    public Register0()
    {
        _register = 0;
        _id = 0x000;
        Res = 0;
    }

    public Register0(uint register)
    {
        _id = 0x000;
        _register = register;
    }

    public uint DCOFF_I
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

    public static readonly Register0 Default = new Register0();
}
