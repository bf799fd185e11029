/*
 * Wraps the register with id 9: ADC_EOC is the single flag at bit 0, and Res fills bits 1–7. The
 * parameterless constructor clears the reserved bits. Register9Settings reads and writes only
 * ADC_EOC.
 */
using TalneNex.Core.Utils;


namespace TalneNex.K1324MP10H4.Device;

public struct Register9 : IRegister
{
    private readonly uint _id;
    private uint _register;

    public Register9()
    {
        _register = 0;
        _id = 0x009;
        Res = 0;
    }

    public Register9(uint register)
    {
        _id = 0x009;
        _register = register;
    }

    public bool ADC_EOC
    {
        get => BinaryUtils.GetBit(_register, 0);
        set => BinaryUtils.SetBit(ref _register, 0, value);
    }

    public uint Res
    {
        get => BinaryUtils.GetBits(_register, 1, 7);
        set => BinaryUtils.SetBits(ref _register, 1, 7, value);
    }

    public uint Register => _register;
    public byte[] GetBytes() => BinaryUtils.GetBytes(_register);

    public byte[] GetId() => BinaryUtils.GetBytes(_id);

    public static readonly Register9 Default = new Register9();
}
