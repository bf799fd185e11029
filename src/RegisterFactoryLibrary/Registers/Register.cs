/*
 * Value-type register whose named segments are joined into one bit string and packed into bytes;
 * copies of the struct share one segment dictionary.
 */
namespace RegisterFactoryLibrary.Registers;

using System.Collections.Generic;
using RegisterFactoryLibrary;
using RegisterFactoryLibrary.Converters;
using RegisterFactoryLibrary.DataSegments;

public struct Register : IRegister
{
    private uint _id;
    public readonly Dictionary<string, IDataSegment> _segments;

    public Register(uint id)
    {
        _id = id;
        _segments = new Dictionary<string, IDataSegment>();
    }

    public void AddSegment(string name, IDataSegment segment) => _segments.Add(name, segment);

    /// <summary>
    /// An unknown name throws KeyNotFoundException.
    /// </summary>
    public IDataSegment GetSegment(string name) => _segments[name];

    public bool[] GetBits()
    {
        List<bool> allBits = new();
        foreach (var segment in _segments.Values)
        {
            bool[] bits = segment.GetBits();
            foreach (var bit in bits)
            {
                allBits.Add(bit);
            }
        }
        // Each segment lists its own bits lowest first, so the reversed array starts with the most
        // significant bit. For example, a true 1-bit segment followed by a 2-bit segment holding 1
        // concatenates to [true, true, false] and becomes [false, true, true].
        allBits.Reverse();

        return allBits.ToArray();
    }

    public byte[] GetBytes()
    {
        bool[] bits = GetBits();
        // Rounds up, so 11 bits need 2 bytes.
        int byteCount = (bits.Length + 7) / 8;
        byte[] bytes = new byte[byteCount];

        for (int i = 0; i < bits.Length; i++)
        {
            if (bits[i])
            {
                // Bit i fills byte i/8 from its top bit down, so [false, true, true] packs to 0x60
                // and the unused low bits of the last byte stay zero.
                bytes[i / 8] |= (byte)(1 << (7 - (i % 8)));
            }
        }

        return bytes;
    }

    /// <summary>
    /// Four bytes, big-endian.
    /// </summary>
    public byte[] GetId() => ByteConverter.GetBytes(_id);


}
