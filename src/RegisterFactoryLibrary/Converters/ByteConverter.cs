/*
 * Turns values into byte arrays: 32-bit integers as four big-endian bytes, and bools and small
 * enum values as one byte; the register encodes its id with the uint form.
 */
namespace RegisterFactoryLibrary.Converters;

using System.Buffers.Binary;

public static class ByteConverter
{
    public static byte[] GetBytes(uint value)
    {
        Span<byte> buffer = new byte[4];
        // Most significant byte first, so 0x01020304 becomes 01 02 03 04.
        BinaryPrimitives.WriteUInt32BigEndian(buffer, value);
        return buffer.ToArray();
    }
    public static byte[] GetBytes(int value)
    {
        Span<byte> buffer = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(buffer, value);
        return buffer.ToArray();
    }

    public static byte[] GetBytes(bool value)
    {
        byte[] bytes = new byte[1];
        bytes[0] = (byte)(value ? 1 : 0);
        return bytes;
    }

    public static byte[] GetBytes<T>(T value)
    where T : Enum
    {
        int enumValue = Convert.ToInt32(value);
        // The enum must fit one byte; -1 or 256 throw rather than wrap.
        if (enumValue < 0 || enumValue > 255)
        {
            throw new ArgumentOutOfRangeException(nameof(value), "Enum value must be between 0 and 255.");
        }

        byte[] bytes = new byte[1];
        bytes[0] = (byte)enumValue;
        return bytes;
    }
}
