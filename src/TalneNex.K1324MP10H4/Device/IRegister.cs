/*
 * Contract for a device register that exposes two byte arrays: its content bytes and its id bytes.
 */
namespace TalneNex.K1324MP10H4.Device;

public interface IRegister
{
    byte[] GetBytes();
    byte[] GetId();
}
