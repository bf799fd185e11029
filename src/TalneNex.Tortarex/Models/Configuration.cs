/*
 * Holds one ADC configuration slot as observable settings that ToRegister turns into a
 * ConfigurationRegister; MainVM writes each slot to the device under its Number when reading
 * starts.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.Tortarex.Device;


namespace TalneNex.Tortarex.Models;

public partial class Configuration : ObservableObject
{
  #region Observable properties

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private byte _number;

  /// <summary>
  /// Defaults for a new slot: bipolar, burnout current off, input buffers on, reference buffers
  /// off, RefIn1 and Pga1.
  /// </summary>
  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private bool _bipolar = true;

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private BurnoutCurrent _burnout = BurnoutCurrent.BurnoutOff;

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private bool _refBufp;

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private bool _refBufm;

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private bool _ainBufp = true;

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private bool _ainBufm = true;

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private RefSel _refSel = RefSel.RefIn1;

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private Pga _pga = Pga.Pga1;

  #endregion
  #region Ctor

  public Configuration(byte number) => _number = number;
  #endregion

  #region Public methods
  /// <summary>
  /// Copies every setting except Number, which the caller passes as the register index; the fields
  /// are value types, so later edits leave the returned register unchanged.
  /// </summary>
  public ConfigurationRegister ToRegister() =>
    new ConfigurationRegister
    {
      Bipolar = Bipolar,
      Burnout = Burnout,
      RefBufp = RefBufp,
      RefBufm = RefBufm,
      AinBufp = AinBufp,
      AinBufm = AinBufm,
      RefSel = RefSel,
      Pga = Pga
    };

  #endregion

}
