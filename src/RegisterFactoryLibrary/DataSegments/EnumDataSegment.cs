/*
 * Segment holding an enum value packed into a chosen number of bits, keeping the low bits of its
 * int value.
 */
using System.Linq;

namespace RegisterFactoryLibrary.DataSegments;

using RegisterFactoryLibrary.Converters;
using CommunityToolkit.Mvvm.ComponentModel;

public class EnumDataSegment<T> : ObservableObject, IDataSegment
    where T : Enum
{
    public object Value
    {
        get
        {
            return EnumValue;
        }
        set
        {
            // Accepts only a boxed T, then notifies listeners.
            EnumValue = (T)value;
            OnPropertyChanged();
        }
    }
    private int _bitLength;

    public T EnumValue { get; set; }


    public EnumDataSegment(T value, int bitLength)
    {
        EnumValue = value;
        _bitLength = bitLength;
    }

    public int GetBitLength() => _bitLength;

    /// <summary>
    /// Value 6 (binary 110) with bit length 2 gives [false, true], so bit 2 is dropped; a length
    /// above 32 still yields 32 bits.
    /// </summary>
    public bool[] GetBits() => BitConverter.GetBits(EnumValue).Take(_bitLength).ToArray();

    /// <summary>
    /// The copy has the same value and width but is a separate object.
    /// </summary>
    public IDataSegment Clone() => new EnumDataSegment<T>(EnumValue, _bitLength);
}
