/*
 * Holds one 32-bit control word as a value type and exposes its fields as properties, each reading
 * or writing a start bit and width through BinaryUtils. The start and width pairs tile bits 0
 * through 31 without overlap, with Adr in the top three bits naming the register. GetBytes hands
 * the word to BinaryUtils for the byte array that MN075Device sends.
 */
using TalneNex.Core.Utils;

namespace TalneNex.MN075.Device;

public struct Register0 : IRegister
{
    private uint _register;

    /// <summary>
    /// Sets Adr to 0 and Res to 1 and leaves every other field zero; default(Register0) bypasses
    /// this constructor and yields Res 0.
    /// </summary>
    public Register0()
    {
        _register = 0;
        Adr = 0;
        Res = 1;
    }

    public Register0(uint register)
    {
        _register = register;
    }

    public uint INT
    {
        get => BinaryUtils.GetBits(_register, 0, 20);
        set => BinaryUtils.SetBits(ref _register, 0, 20, value);
    }

    public PR PR
    {
        get => (PR)(byte)BinaryUtils.GetBits(_register, 20, 1);
        set => BinaryUtils.SetBits(ref _register, 20, 1, (uint)(byte)value);
    }

    public uint Res
    {
        get => BinaryUtils.GetBits(_register, 21, 1);
        set => BinaryUtils.SetBits(ref _register, 21, 1, (uint)(byte)value);
    }

    public bool SP
    {
        get => BinaryUtils.GetBit(_register, 22);
        set => BinaryUtils.SetBit(ref _register, 22, value);
    }

    public DT DT
    {
        get => (DT)(byte)BinaryUtils.GetBits(_register, 23, 2);
        set => BinaryUtils.SetBits(ref _register, 23, 2, (uint)(byte)value);
    }

    public ST ST
    {
        get => (ST)(byte)BinaryUtils.GetBits(_register, 25, 3);
        set => BinaryUtils.SetBits(ref _register, 25, 3, (uint)(byte)value);
    }

    public bool ENO1
    {
        get => BinaryUtils.GetBit(_register, 28);
        set => BinaryUtils.SetBit(ref _register, 28, value);
    }


    public uint Adr
    {
        get => BinaryUtils.GetBits(_register, 29, 3);
        set => BinaryUtils.SetBits(ref _register, 29, 3, (uint)(byte)value);
    }

    public uint Register => _register;

    public byte[] GetBytes() => BinaryUtils.GetBytes(_register);

    public static readonly Register0 Default = new();
}
