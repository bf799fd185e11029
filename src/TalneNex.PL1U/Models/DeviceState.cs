/*
 * Holds the editable settings of one PL1U control register as observable properties that a UI can
 * bind to and that can be saved as JSON. ToRegister and FromRegister convert between this model
 * and ControlRegister, one field at a time. OutputCurrentOfCurrentSwitch stores no data of its
 * own. It is a six-bit view over the three Pfd enable flags and the three Pfd C0 flags. Each of
 * those six flags also raises a change notification for the combined value, so bindings to either
 * form stay in step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.Core.Utils;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using TalneNex.PL1U.Device;

namespace TalneNex.PL1U.Models;

public partial class DeviceState : ObservableObject
{
    /// <summary>
    /// 输出电流开关组合
    /// </summary>
    [JsonIgnore]
    public OutputCurrentOfCurrentSwitch OutputCurrentOfCurrentSwitch
    {
        // Passes the six flags to BinaryUtils.GetByte in the same order the setter reads them,
        // Pfd1En first and Pfd3C0 last. A value therefore survives a set followed by a get only if
        // GetByte puts its first argument in bit 0. Bits 6 and 7 of the result come only from
        // whatever GetByte produces, not from any stored field.
        get => (OutputCurrentOfCurrentSwitch)BinaryUtils.GetByte(Pfd1En, Pfd2En, Pfd3En, Pfd1C0, Pfd2C0, Pfd3C0);
        // Splits the enum value into six flags and ignores bits 6 and 7. For example, 0b000101
        // gives Pfd1En and Pfd3En true and the other four flags false. Each assignment fires its
        // own notifications, so a listener can briefly see a mix of old and new bits.
        set
        {
            // Bits 0 to 2 are the three enable flags, in switch order 1, 2, 3.
            Pfd1En = BinaryUtils.GetBit((byte)value, 0);
            Pfd2En = BinaryUtils.GetBit((byte)value, 1);
            Pfd3En = BinaryUtils.GetBit((byte)value, 2);
            // Bits 3 to 5 are the three C0 current flags, in the same switch order.
            Pfd1C0 = BinaryUtils.GetBit((byte)value, 3);
            Pfd2C0 = BinaryUtils.GetBit((byte)value, 4);
            Pfd3C0 = BinaryUtils.GetBit((byte)value, 5);
        }
    }

    /// <summary>
    /// Builds a new ControlRegister with every one of the 21 backing properties copied as it
    /// stands. Nothing is range-checked or masked here, so a divider value too wide for its
    /// register field is passed on unchanged. The combined OutputCurrentOfCurrentSwitch is not
    /// copied; its bits reach the register through the six Pfd flags.
    /// </summary>
    public ControlRegister ToRegister() => new()
    {
        OutputMultiplexerOperatingMode = OutputMultiplexerOperatingMode,
        MultiplexerEnable = MultiplexerEnable,
        CaptureDetectorDividerDivisionFactor = CaptureDetectorDividerDivisionFactor,
        CaptureDetectorOperatingMode = CaptureDetectorOperatingMode,
        CurrentSettingModeOfTheCurrentSwitch = CurrentSettingModeOfTheCurrentSwitch,
        Cp3Cs = Cp3Cs,
        Cp2Cm = Cp2Cm,
        Cp2Cs = Cp2Cs,
        Cp1Cs0 = Cp1Cs0,
        Cp1Cs1 = Cp1Cs1,
        ReferenceDividerDivisionFactor = ReferenceDividerDivisionFactor,
        InputFrequencyDivisionFactor = InputFrequencyDivisionFactor,
        Pfd3C0 = Pfd3C0,
        Pfd2C0 = Pfd2C0,
        Pfd1C0 = Pfd1C0,
        FpdAndCurrentSwitchesOperatingMode = FpdAndCurrentSwitchesOperatingMode,
        Pfd3En = Pfd3En,
        Pfd2En = Pfd2En,
        Pfd1En = Pfd1En,
        PreDividerFrequencyOperatingMode = PreDividerFrequencyOperatingMode,
        ChipMode = ChipMode
    };

    /// <summary>
    /// Returns a new DeviceState instead of updating this one, so anything bound to an existing
    /// instance must be pointed at the result. The object initializer runs after the field
    /// initializers, so all 21 defaults declared below are overwritten by the register's values. A
    /// property added here without a matching line would silently keep its default.
    /// </summary>
    public static DeviceState FromRegister(ControlRegister register) => new()
    {
        OutputMultiplexerOperatingMode = register.OutputMultiplexerOperatingMode,
        MultiplexerEnable = register.MultiplexerEnable,
        CaptureDetectorDividerDivisionFactor = register.CaptureDetectorDividerDivisionFactor,
        CaptureDetectorOperatingMode = register.CaptureDetectorOperatingMode,
        CurrentSettingModeOfTheCurrentSwitch = register.CurrentSettingModeOfTheCurrentSwitch,
        Cp3Cs = register.Cp3Cs,
        Cp2Cm = register.Cp2Cm,
        Cp2Cs = register.Cp2Cs,
        Cp1Cs0 = register.Cp1Cs0,
        Cp1Cs1 = register.Cp1Cs1,
        ReferenceDividerDivisionFactor = register.ReferenceDividerDivisionFactor,
        InputFrequencyDivisionFactor = register.InputFrequencyDivisionFactor,
        Pfd3C0 = register.Pfd3C0,
        Pfd2C0 = register.Pfd2C0,
        Pfd1C0 = register.Pfd1C0,
        FpdAndCurrentSwitchesOperatingMode = register.FpdAndCurrentSwitchesOperatingMode,
        Pfd3En = register.Pfd3En,
        Pfd2En = register.Pfd2En,
        Pfd1En = register.Pfd1En,
        PreDividerFrequencyOperatingMode = register.PreDividerFrequencyOperatingMode,
        ChipMode = register.ChipMode
    };

    /// <summary>
    /// 天线选择电路工作模式
    /// </summary>
    [ObservableProperty]
    private OutputMultiplexerOperatingMode _outputMultiplexerOperatingMode = OutputMultiplexerOperatingMode.FbDiv;

    /// <summary>
    /// 天线选择电路开关
    /// </summary>
    [ObservableProperty]
    private bool _multiplexerEnable = true;

    /// <summary>
    /// 捕获检测器分频系数
    /// </summary>
    [ObservableProperty, SuppressMessage("ReSharper", "InconsistentNaming")]
    private byte _captureDetectorDividerDivisionFactor = 0b000;

    /// <summary>
    /// 捕获检测器工作模式
    /// </summary>
    [ObservableProperty]
    private bool _captureDetectorOperatingMode = false;

    /// <summary>
    /// 电流开关组合电流输出设置方式
    /// </summary>
    [ObservableProperty]
    private bool _currentSettingModeOfTheCurrentSwitch = false;

    /// <summary>
    /// CS引脚输出 3 开关
    /// </summary>
    [ObservableProperty]
    private bool _cp3Cs = true;

    /// <summary>
    /// CM引脚输出 2 开关
    /// </summary>
    [ObservableProperty]
    private bool _cp2Cm = true;

    /// <summary>
    /// CS引脚输出 2 开关
    /// </summary>
    [ObservableProperty]
    private bool _cp2Cs = true;

    /// <summary>
    /// CS0引脚输出 1 开关
    /// </summary>
    [ObservableProperty]
    private bool _cp1Cs0 = true;

    /// <summary>
    /// CS1引脚输出 1 开关
    /// </summary>
    [ObservableProperty]
    private bool _cp1Cs1 = true;

    /// <summary>
    /// 参考分频主寄存器
    /// </summary>
    [ObservableProperty, SuppressMessage("ReSharper", "InconsistentNaming")]
    private byte _referenceDividerDivisionFactor = 0b110010;

    /// <summary>
    /// 输入分频主寄存器
    /// </summary>
    [ObservableProperty, SuppressMessage("ReSharper", "InconsistentNaming")]
    private ushort _inputFrequencyDivisionFactor = 0b1111101000;

    /// <summary>
    /// 电流开关组合开关 3 输出电流设置
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(OutputCurrentOfCurrentSwitch))]
    private bool _pfd3C0 = true;

    /// <summary>
    /// 电流开关组合开关 2 输出电流设置
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(OutputCurrentOfCurrentSwitch))]
    private bool _pfd2C0 = true;

    /// <summary>
    /// 电流开关组合开关 1 输出电流设置
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(OutputCurrentOfCurrentSwitch))]
    private bool _pfd1C0 = true;

    /// <summary>
    /// FPD与电流开关工作模式
    /// </summary>
    [ObservableProperty]
    private FpdAndCurrentSwitchesOperatingMode _fpdAndCurrentSwitchesOperatingMode =
        FpdAndCurrentSwitchesOperatingMode.OperatingMode;

    /// <summary>
    /// 电流开关组合开关 3 使能
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(OutputCurrentOfCurrentSwitch))]
    private bool _pfd3En = true;

    /// <summary>
    /// 电流开关组合开关 2 使能
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(OutputCurrentOfCurrentSwitch))]
    private bool _pfd2En = true;

    /// <summary>
    /// 电流开关组合开关 1 使能
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(OutputCurrentOfCurrentSwitch))]
    private bool _pfd1En = true;

    /// <summary>
    /// 预分频级频率工作模式
    /// </summary>
    [ObservableProperty]
    private PreDividerFrequencyOperatingMode _preDividerFrequencyOperatingMode =
        PreDividerFrequencyOperatingMode.Under2000MHz;

    /// <summary>
    /// 芯片模式
    /// </summary>
    [ObservableProperty]
    private bool _chipMode = false;
}
