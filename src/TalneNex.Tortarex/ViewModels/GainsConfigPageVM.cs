/*
 * Gain page over the device state's gains. Each gain holds either a register value or the
 * undefined marker, and the converter shows that marker as an empty number box. GetDefaults resets
 * the device and copies its gains into the model.
 */
namespace TalneNex.Tortarex.ViewModels;

using System;

using Avalonia.Data.Converters;

using CommunityToolkit.Mvvm.Input;

using Core.Services;

using Device;
using Models;
using Core;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

public partial class GainsConfigPageVM(
    DeviceState deviceState,
    ITortarexDevice tortarexDevice,
    IModuleTools moduleTools)
    : ViewModelBase
{
    private readonly ITortarexDevice _tortarexDevice = tortarexDevice;

    private readonly IModuleTools _moduleTools = moduleTools;

    public Gain[] Gains { get; } = deviceState.Gains;

    [RelayCommand]
    public void GetDefaults()
    {
        try
        {
            _tortarexDevice.Reset();
            // Copies by index, so the device must expose at least as many gains as the model has.
            // If an exception is thrown midway, the gains already copied keep their new values.
            for (var i = 0; i < Gains.Length; i++)
                Gains[i].Value = _tortarexDevice.Gains[i].Register;
        }
        catch (Exception exc)
        {
            _moduleTools.LogErrorAndShowMessage(exc);
        }
    }

    public static readonly GainNumberBoxValueConverter GainNumberBoxValueConverterInstance = new();

    [RelayCommand]
    public void SwitchGainMode(Gain gain)
    {
        // Toggles between the undefined marker and a fixed starting register value.
        if (gain.IsUndefined)
            gain.Value = 0x500000u;
        else
            gain.Value = GainRegister.Undefined.Register;
    }

    public class GainNumberBoxValueConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            (uint)value! == GainRegister.Undefined.Register ? null : (decimal)(uint)value;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            value is null ? GainRegister.Undefined.Register : (uint)(decimal)value;
    }
}
