/*
 * Encodes register values into two-byte SPI frames and sends or reads them through the injected
 * SPI device. The address and the read/write flag are mutable state that GetBytes folds into every
 * frame, so SetAddress and SetReadWriteMode must be called before encoding. Read sets the flag
 * itself and clears it again once the transfer returns.
 */
using TalneNex.Core.Services;
using TalneNex.Core.Utils;

namespace TalneNex.K1324MP10H4.Device;

public class K1324MP10H4Device
{
    public readonly ISpiDevice _spi;

    private uint _addr = 0;
    private bool _read_write = false;

    public K1324MP10H4Device(ISpiDevice spi)
    {
        _spi = spi;
    }

    public void Write(IRegister register)
    {
        _spi.Write(GetBytes(register));
    }

    public byte[] GetBytes(IRegister register)
    {
        var result = new byte[2];

        var idBytes = register.GetId();
        var idLowByte = idBytes[3];
        var idNibble = (byte)(idLowByte & 0b00001111);

        var readWriteBit = (byte)(_read_write ? 0b00000001 : 0b00000000);
        var addressBits = (byte)(_addr & 0b00000111);

        // Byte 0 holds the id nibble in bits 7–4, the read/write flag in bit 3 and the address in
        // bits 2–0. For example, id 7 in read mode at address 2 gives 0x70 | 0x08 | 0x02 = 0x7A.
        // Byte 1 is taken from the register's own bytes.
        var firstByte = (byte)((idNibble << 4) | (readWriteBit << 3) | addressBits);
        result[0] = firstByte;

        var regBytes = register.GetBytes();
        result[1] = regBytes[3];

        return result;
    }

    /// <summary>
    /// Sends the register in read mode with a full-duplex transfer and switches back to write mode;
    /// the chip's answer is the last byte returned.
    /// </summary>
    public byte Read(IRegister register)
    {
        SetReadWriteMode(true);
        var writeBytes = GetBytes(register);
        var readBytes = new byte[writeBytes.Length];
        _spi.TransferFullDuplex(writeBytes, readBytes);
        SetReadWriteMode(false);
        return readBytes[^1];
    }

    public string GetBytesAsHexString(IRegister register)
    {
        return BinaryUtils.ConvertToHexString(GetBytes(register));
    }

    public void SetAddress(uint address)
    {
        _addr = address;
    }

    public void SetReadWriteMode(bool readWriteMode)
    {
        _read_write = readWriteMode;
    }
}
