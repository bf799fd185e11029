namespace RegisterFactoryLibrary.DataSegments;

/// <summary>
/// A named register field that reports its own width and bits and can produce an independent copy.
/// </summary>
public interface IDataSegment
{
    object Value { get; set; }
    int GetBitLength();
    /// <summary>
    /// The contract is that the length equals GetBitLength and the least significant bit comes
    /// first.
    /// </summary>
    bool[] GetBits();
    IDataSegment Clone();
}
