/*
 * Exposes register 9's end-of-conversion flag as one observable boolean. ToRegister writes only
 * that bit, so the reserved bits of the produced Register9 stay zero.
 */
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.K1324MP10H4.Device;

namespace TalneNex.K1324MP10H4.Models;

public partial class Register9Settings : ObservableObject, IRegisterSettings
{
    public Register9Settings Clone() =>
        new() { AdceocValue = AdceocValue };

    public IRegister ToRegister() =>
        new Register9() { ADC_EOC = AdceocValue };

    public Register9Settings FromRegister(Register9 register) =>
        new() { AdceocValue = register.ADC_EOC };

    IRegisterSettings IRegisterSettings.FromRegister(IRegister register)
    {
        return FromRegister((Register9)register);
    }

    [ObservableProperty]
    bool _adceocValue = false;
}
