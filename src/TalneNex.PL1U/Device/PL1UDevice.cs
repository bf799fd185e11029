/*
 * Sends a ControlRegister to the device by writing its serialised bytes through the injected SPI
 * device.
 */
using TalneNex.Core.Services;

namespace TalneNex.PL1U.Device
{
    public class PL1UDevice
    {
        private readonly ISpiDevice _spi;

        public PL1UDevice(ISpiDevice spi)
        {
            _spi = spi;
        }

        public void Write(ControlRegister register)
        {
            _spi.Write(register.GetBytes());
        }
    }
}
