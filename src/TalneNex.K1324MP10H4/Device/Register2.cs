/*
 * Wraps the register with id 2 as two four-bit phase fields: PHASE_I occupies the low nibble and
 * PHASE_Q the high nibble. There is no reserved field, so the two fields cover all eight bits. The
 * parameterless constructor leaves both fields at zero.
 */
using TalneNex.Core.Utils;


namespace TalneNex.K1324MP10H4.Device;

public struct Register2 : IRegister
{
    private readonly uint _id;
    private uint _register;

    public Register2()
    {
        _register = 0;
        _id = 0x002;
    }

    public Register2(uint register)
    {
        _id = 0x002;
        _register = register;
    }

    public uint PHASE_I
    {
        get => BinaryUtils.GetBits(_register, 0, 4);
        set => BinaryUtils.SetBits(ref _register, 0, 4, value);
    }

    public uint PHASE_Q
    {
        get => BinaryUtils.GetBits(_register, 4, 4);
        set => BinaryUtils.SetBits(ref _register, 4, 4, value);
    }    

    public uint Register => _register;
    public byte[] GetBytes() => BinaryUtils.GetBytes(_register);

    public byte[] GetId() => BinaryUtils.GetBytes(_id);

    public static readonly Register2 Default = new Register2();
}
