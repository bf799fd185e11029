namespace RegisterFactoryLibrary.DataSegments;

/// <summary>
/// Single-bit field; its width is always 1 regardless of how the value changes.
/// </summary>
public class BoolDataSegment : IDataSegment
{
    public object Value
    {
        get
        {
            return BoolValue;
        }
        set
        {
            // Throws InvalidCastException for anything but a boxed bool, including null.
            BoolValue = (bool)value;
        }
    }

    private int _bitLength;

    public bool BoolValue { get; set; }

    public BoolDataSegment(bool value)
    {
        BoolValue = value;
        _bitLength = 1;
    }

    public int GetBitLength() => _bitLength;

    public bool[] GetBits() => [BoolValue];

    public IDataSegment Clone() => new BoolDataSegment(BoolValue);
}
