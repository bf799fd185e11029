/*
 * Sends each register's bytes, taken from its GetBytes, to the injected SPI device in one write
 * per call.
 */
using TalneNex.Core.Services;

namespace TalneNex.MN075.Device;

public class MN075Device
{
    private readonly ISpiDevice _spi;

    public MN075Device(ISpiDevice spi)
    {
        _spi = spi;
    }

    public void Write(IRegister register)
    {
        var data = register.GetBytes();
        _spi.Write(data);
    }
}
