/*
 * Exposes register 8's ADC_OUT as one observable uint property. It converts to and from Register8
 * and copies itself the same way Register7Settings does.
 */
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.K1324MP10H4.Device;

namespace TalneNex.K1324MP10H4.Models;

public partial class Register8Settings : ObservableObject, IRegisterSettings
{
    public Register8Settings Clone() =>
        new() { AdcoutValue = AdcoutValue };

    public IRegister ToRegister() =>
        new Register8() { ADC_OUT = AdcoutValue };

    public Register8Settings FromRegister(Register8 register) =>
        new() { AdcoutValue = register.ADC_OUT };

    IRegisterSettings IRegisterSettings.FromRegister(IRegister register)
    {
        return FromRegister((Register8)register);
    }

    [ObservableProperty]
    uint _adcoutValue = 0;
}
