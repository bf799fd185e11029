/*
 * Sends register bytes to the device over SPI, or renders those same bytes as hex text for
 * display.
 */
using System.Net.Mime;
using System.Text;
using RegisterFactoryLibrary.Registers;
using TalneNex.Core.Services;
using TalneNex.Core.Utils;

namespace TalneNex.SYNTV1.Device
{
    public class SYNTV1Device
    {
        public readonly ISpiDevice _spi;

        public SYNTV1Device(ISpiDevice spi)
        {
            this._spi = spi;
        }

        public void Write(IRegister register)
        {
            // The whole register goes out in one SPI write, in the byte order that GetBytes
            // returns.
            _spi.Write(register.GetBytes());
        }

        public byte[] GetBytes(IRegister register)
        {
            return register.GetBytes();
        }

        public string GetBytesAsHexString(IRegister register)
        {
            return BinaryUtils.ConvertToHexString(GetBytes(register));
        }
    }
}
