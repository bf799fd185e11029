/*
 * Segment holding a signed int cut to a chosen bit width.
 */
using System.Linq;

namespace RegisterFactoryLibrary.DataSegments;

using RegisterFactoryLibrary.Converters;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

public class IntDataSegment : ObservableObject, IDataSegment
{
    [JsonIgnore]
    public object Value
    {
        get
        {
            return IntValue;
        }
        set
        {
            // Only a boxed int is accepted; assigning IntValue directly raises no notification.
            IntValue = (int)value;
            OnPropertyChanged();
        }
    }
    private int _bitLength;
    /// <summary>
    /// Private, but JsonInclude still writes the width next to IntValue.
    /// </summary>
    [JsonInclude] private int BitLength => _bitLength;
    public int IntValue { get; set; }

    public IntDataSegment(int intValue, int bitLength)
    {
        IntValue = intValue;
        _bitLength = bitLength;
    }
    public int GetBitLength() => _bitLength;

    /// <summary>
    /// Two's complement bits, lowest first: -1 with width 4 gives four true bits, and the sign
    /// above the width is lost.
    /// </summary>
    public bool[] GetBits() => BitConverter.GetBits(IntValue).Take(_bitLength).ToArray();

    public IDataSegment Clone() => new IntDataSegment(IntValue, _bitLength);
}
