/*
 * One-bit segment holding a bool, readable typed or as a boxed Value.
 */
namespace RegisterFactoryLibrary.DataSegments;

using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

public class BoolDataSegment : ObservableObject, IDataSegment
{
    /// <summary>
    /// JSON skips this boxed copy and writes BoolValue instead.
    /// </summary>
    [JsonIgnore]
    public object Value
    {
        get
        {
            return BoolValue;
        }
        set
        {
            // Anything but a boxed bool throws InvalidCastException; only this setter raises
            // PropertyChanged, not a direct BoolValue assignment.
            BoolValue = (bool)value;
            OnPropertyChanged();
        }
    }

    private int _bitLength;

    public bool BoolValue { get; set; }

    public BoolDataSegment(bool boolValue)
    {
        BoolValue = boolValue;
        _bitLength = 1;
    }

    public int GetBitLength() => _bitLength;

    public bool[] GetBits() => [BoolValue];

    public IDataSegment Clone() => new BoolDataSegment(BoolValue);
}
