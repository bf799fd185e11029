/*
 * Holds the control register with id 7 as six single-bit flags in bits 0–5: soft reset, ADC
 * enable, ADC clock select, conversion start, and the temperature and detector output enables. Two
 * reserved bits occupy bits 6–7. Each flag reads or writes one bit of the raw value through
 * BinaryUtils, so setting one flag leaves the others untouched. Register7Settings builds instances
 * flag by flag through the parameterless constructor.
 */
using TalneNex.Core.Utils;


namespace TalneNex.K1324MP10H4.Device;

public struct Register7 : IRegister
{
    private readonly uint _id;
    private uint _register;

    public Register7()
    {
        _register = 0;
        _id = 0x007;
        Res = 0;
    }

    public Register7(uint register)
    {
        _id = 0x007;
        _register = register;
    }

    public bool SOFT_RESET
    {
        get => BinaryUtils.GetBit(_register, 0);
        set => BinaryUtils.SetBit(ref _register, 0, value);
    }

    public bool ADC_EN
    {
        get => BinaryUtils.GetBit(_register, 1);
        set => BinaryUtils.SetBit(ref _register, 1, value);
    }

    public bool ADC_CLKFREQ_SEL
    {
        get => BinaryUtils.GetBit(_register, 2);
        set => BinaryUtils.SetBit(ref _register, 2, value);
    }

    public bool ST_CONV
    {
        get => BinaryUtils.GetBit(_register, 3);
        set => BinaryUtils.SetBit(ref _register, 3, value);
    }

    public bool VTEMP_OUT_EN
    {
        get => BinaryUtils.GetBit(_register, 4);
        set => BinaryUtils.SetBit(ref _register, 4, value);
    }

    public bool VDETOUT_EN
    {
        get => BinaryUtils.GetBit(_register, 5);
        set => BinaryUtils.SetBit(ref _register, 5, value);
    }

    public uint Res
    {
        get => BinaryUtils.GetBits(_register, 6, 2);
        set => BinaryUtils.SetBits(ref _register, 6, 2, value);
    }

    public uint Register => _register;
    public byte[] GetBytes() => BinaryUtils.GetBytes(_register);

    public byte[] GetId() => BinaryUtils.GetBytes(_id);

    /// <summary>
    /// Built through the parameterless constructor, so _id is 7. default(Register7) would skip that
    /// constructor and leave _id at zero.
    /// </summary>
    public static readonly Register7 Default = new Register7();
}
