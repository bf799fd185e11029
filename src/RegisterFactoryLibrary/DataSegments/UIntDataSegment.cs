/*
 * Segment holding an unsigned int cut to a chosen bit width, with a Value setter that takes
 * several numeric types so loosely typed input can be assigned.
 */
using System.Linq;

namespace RegisterFactoryLibrary.DataSegments;

using RegisterFactoryLibrary.Converters;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

public class UIntDataSegment : ObservableObject, IDataSegment
{
    [JsonIgnore]
    public object Value
    {
        get
        {
            return UIntValue;
        }
        set
        {
            // A boxed uint is taken as is and a non-negative int is reinterpreted. A decimal in
            // range is truncated toward zero, so 3.7m stores 3. Anything else, such as -1, a long
            // or a null, throws InvalidCastException, and then no notification is raised.
            switch (value)
            {
                case uint uintValue:
                    UIntValue = uintValue;
                    break;
                case int intValue when intValue >= 0:
                    UIntValue = (uint)intValue;
                    break;
                case decimal decimalValue when decimalValue >= 0 && decimalValue <= uint.MaxValue:
                    UIntValue = (uint)decimalValue;
                    break;
                default:
                    throw new InvalidCastException("Value must be of type uint, a positive int, or a decimal in the range [0, uint.MaxValue].");
            }
            OnPropertyChanged();
        }
    }
    private int _bitLength;
    /// <summary>
    /// Private, but JsonInclude writes the width next to UIntValue.
    /// </summary>
    [JsonInclude] private int BitLength => _bitLength;
    public uint UIntValue { get; set; }

    public UIntDataSegment(uint uIntValue, int bitLength)
    {
        UIntValue = uIntValue;
        _bitLength = bitLength;
    }
    public int GetBitLength() => _bitLength;

    /// <summary>
    /// Value 13 (binary 1101) with width 3 gives [true, false, true]; bit 3 is dropped.
    /// </summary>
    public bool[] GetBits() => BitConverter.GetBits(UIntValue).Take(_bitLength).ToArray();
    public IDataSegment Clone() => new UIntDataSegment(UIntValue, _bitLength);
}
