using System.Numerics;

namespace TalneNex.Core.Utils;

/// <summary>
/// Bit fields of register words; bit 0 is the least significant, byte arrays are MSB first.
/// </summary>
public static class BinaryUtils
{
    public static T CreateBitmask<T>(int bits) where T : IBinaryInteger<T> => bits >= T.AllBitsSet.GetByteCount() * 8
        ? T.AllBitsSet
        : (T.One << bits) - T.One;

    public static uint GetBits(uint value, int start, int length) => (value >> start) & CreateBitmask<uint>(length);

    public static ulong GetBits(ulong value, int start, int length) => (value >> start) & CreateBitmask<ulong>(length);

    public static void SetBits(ref uint value, int start, int length, uint bits)
    {
        var mask = CreateBitmask<uint>(length) << start;
        value = (value & ~mask) | ((bits << start) & mask);
    }

    public static void SetBits(ref ulong value, int start, int length, ulong bits)
    {
        var mask = CreateBitmask<ulong>(length) << start;
        value = (value & ~mask) | ((bits << start) & mask);
    }

    public static bool GetBit(uint value, int bit) => GetBits(value, bit, 1) == 1;

    public static bool GetBit(ulong value, int bit) => GetBits(value, bit, 1) == 1;

    public static bool GetBit(byte value, int bit) => GetBits(value, bit, 1) == 1;

    public static void SetBit(ref uint value, int bit, bool set) => SetBits(ref value, bit, 1, set ? 1u : 0u);

    public static void SetBit(ref ulong value, int bit, bool set) => SetBits(ref value, bit, 1, set ? 1ul : 0ul);

    /// <summary>
    /// Four bytes, the most significant first.
    /// </summary>
    public static byte[] GetBytes(uint value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];

    /// <summary>
    /// The low 48 bits as six bytes, the most significant first.
    /// </summary>
    public static byte[] GetBytes48(ulong value) => Enumerable.Range(0, 6).Select(i => (byte)(value >> (40 - 8 * i))).ToArray();

    /// <summary>
    /// Packs up to eight flags, the first into bit 0.
    /// </summary>
    public static byte GetByte(params bool[] bits)
    {
        uint value = 0;
        for (var i = 0; i < bits.Length; i++) SetBit(ref value, i, bits[i]);
        return (byte)value;
    }

    public static string ConvertToHexString(ReadOnlySpan<byte> bytes) => Convert.ToHexString(bytes);

    /// <summary>
    /// "DEAD" gives 0xDE, 0xAD; an odd count of digits is read with a leading zero.
    /// </summary>
    public static byte[] ConvertStringToByteSpan(string hex) => Convert.FromHexString(hex.Length % 2 == 0 ? hex : "0" + hex);
}
