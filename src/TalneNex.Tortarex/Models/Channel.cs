/*
 * Holds one channel's observable settings and its latest reading; ToRegister copies the settings
 * into a ChannelRegister, which MainVM writes to the device under Number before reading starts.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.Tortarex.Device;


namespace TalneNex.Tortarex.Models;

public partial class Channel : ObservableObject
{
  #region Observable properties

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private byte _number;

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private bool _enable;

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private byte _setup;

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private Ain _ainP = Ain.Ain0;

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private Ain _ainM = Ain.Ain1;

  /// <summary>
  /// Latest averaged reading, set by MainVM; JsonIgnore keeps it out of serialized settings.
  /// </summary>
  [ObservableProperty]
  [property: JsonIgnore]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private double _value;

  #endregion

  #region Ctor

  public Channel(byte number) => _number = number;
  #endregion

  #region Public methods
  /// <summary>
  /// Number and Value are not copied; MainVM passes Number separately as the register index.
  /// </summary>
  public ChannelRegister ToRegister() =>
    new ChannelRegister {Enable = Enable, Setup = Setup, AinP = AinP, AinM = AinM};

  #endregion
}
