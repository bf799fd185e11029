/*
 * Contract for one bit field: a boxed value, its width, its bits least significant first, and a
 * copy.
 */
namespace RegisterFactoryLibrary.DataSegments;

using System.ComponentModel;
using System.Text.Json.Serialization;

/// <summary>
/// Type tags let System.Text.Json round-trip these segment kinds through the interface.
/// </summary>
[JsonDerivedType(typeof(UIntDataSegment), "uint")]
[JsonDerivedType(typeof(BoolDataSegment), "bool")]
[JsonDerivedType(typeof(IntDataSegment), "int")]
public interface IDataSegment : INotifyPropertyChanged
{
    object Value { get; set; }
    int GetBitLength();
    bool[] GetBits();
    IDataSegment Clone();
}
