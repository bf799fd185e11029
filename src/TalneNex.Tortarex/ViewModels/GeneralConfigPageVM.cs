/*
 * General settings page. It exposes the device state's ADC settings and power mode, and shows the
 * device's id in a dialog.
 */
namespace TalneNex.Tortarex.ViewModels;

using CommunityToolkit.Mvvm.Input;

using Core.Services;
using Core.Utils;

using Device;
using Models;
using Core;

public partial class GeneralConfigPageVM(
    DeviceState deviceState,
    ITortarexDevice device,
    IModuleTools moduleTools)
    : ViewModelBase
{
    private readonly ITortarexDevice _device = device;
    private readonly IDialogService _dialogService = moduleTools.DialogService;

    public static readonly EnumElementInfo<PowerModes>[] PowerModesElements =
        EnumHelper.Get<PowerModes>();

    public GeneralAdcSettings GeneralAdcSettings { get; } = deviceState.General;

    /// <summary>
    /// Starts at the model's power mode; PowerMode reads this field, not GeneralAdcSettings.
    /// </summary>
    private EnumElementInfo<PowerModes> _powerMode = EnumHelper.Get(deviceState.General.PowerMode);

    public EnumElementInfo<PowerModes> PowerMode
    {
        get => _powerMode;
        set
        {
            // Compares against the model, not the field; when they are equal, the field is left as
            // it is. The setter raises no change notification itself.
            if (GeneralAdcSettings.PowerMode == value.Element)
                return;

            _powerMode = value;
            GeneralAdcSettings.PowerMode = value.Element;
        }
    }

    [RelayCommand]
    private void GetId()
    {
        var id = _device.GetId();
        // Shows the id in decimal and hex, so 255 appears as "Id: 255 (0xFF)". Exceptions from
        // GetId are not caught here.
        _dialogService.ShowMessage($"Id: {id} (0x{id:X})");
    }
}
