/*
 * A bindable editing model for register 7: the ObservableProperty fields below generate six public
 * boolean properties that mirror the register's flags. ToRegister packs them into a fresh
 * Register7. FromRegister unpacks a register into a new settings object, and Clone copies the
 * flags into another instance. None of these three methods changes the current object.
 */
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.K1324MP10H4.Device;

namespace TalneNex.K1324MP10H4.Models;

public partial class Register7Settings : ObservableObject, IRegisterSettings
{
    public Register7Settings Clone() =>
        new()
        {
            SoftresetEnable = SoftresetEnable,
            AdcenEnable = AdcenEnable,
            AdcclkfreqselEnable = AdcclkfreqselEnable,
            StconvEnable = StconvEnable,
            VtempoutenEnable = VtempoutenEnable,
            VdetoutenEnable = VdetoutenEnable,
        };

    public IRegister ToRegister() =>
        new Register7()
        {
            SOFT_RESET = SoftresetEnable,
            ADC_EN = AdcenEnable,
            ADC_CLKFREQ_SEL = AdcclkfreqselEnable,
            ST_CONV = StconvEnable,
            VTEMP_OUT_EN = VtempoutenEnable,
            VDETOUT_EN = VdetoutenEnable,
        };

    public Register7Settings FromRegister(Register7 register) =>
        new()
        {
            SoftresetEnable = register.SOFT_RESET,
            AdcenEnable = register.ADC_EN,
            AdcclkfreqselEnable = register.ADC_CLKFREQ_SEL,
            StconvEnable = register.ST_CONV,
            VtempoutenEnable = register.VTEMP_OUT_EN,
            VdetoutenEnable = register.VDETOUT_EN,
        };

    /// <summary>
    /// Unboxes the interface value. Any IRegister that is not a Register7 throws
    /// InvalidCastException, and null throws NullReferenceException.
    /// </summary>
    IRegisterSettings IRegisterSettings.FromRegister(IRegister register)
    {
        return FromRegister((Register7)register);
    }

    [ObservableProperty]
    bool _softresetEnable = false;

    [ObservableProperty]
    bool _adcenEnable = false;

    [ObservableProperty]
    bool _adcclkfreqselEnable = false;

    [ObservableProperty]
    bool _stconvEnable = false;

    /// <summary>
    /// Only this flag starts on, so a fresh instance converts to a register value of 0x10 (bit 4).
    /// </summary>
    [ObservableProperty]
    bool _vtempoutenEnable = true;

    [ObservableProperty]
    bool _vdetoutenEnable = false;
}
