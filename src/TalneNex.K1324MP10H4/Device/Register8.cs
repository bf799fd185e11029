/*
 * Carries the register with id 8 as a single ADC_OUT field covering all eight bits from bit 0. For
 * values up to 255, Register and ADC_OUT therefore read the same.
 */
using TalneNex.Core.Utils;


namespace TalneNex.K1324MP10H4.Device;

public struct Register8 : IRegister
{
    private readonly uint _id;
    private uint _register;

    public Register8()
    {
        _register = 0;
        _id = 0x008;
    }

    public Register8(uint register)
    {
        _id = 0x008;
        _register = register;
    }

    public uint ADC_OUT
    {
        get => BinaryUtils.GetBits(_register, 0, 8);
        set => BinaryUtils.SetBits(ref _register, 0, 8, value);
    }       

    public uint Register => _register;
    public byte[] GetBytes() => BinaryUtils.GetBytes(_register);

    public byte[] GetId() => BinaryUtils.GetBytes(_id);

    public static readonly Register8 Default = new Register8();
}
