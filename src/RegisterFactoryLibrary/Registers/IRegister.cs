/*
 * A register seen as its packed bits, packed bytes and encoded id.
 */
namespace RegisterFactoryLibrary.Registers;

public interface IRegister
{

    bool[] GetBits();
    byte[] GetBytes();
    byte[] GetId();
}
