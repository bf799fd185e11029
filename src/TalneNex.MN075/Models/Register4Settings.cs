/*
 * Holds editable, change-notifying values for register 4 and converts them field by field to and
 * from the device's Register4 object. ToRegister builds a device register from the current values,
 * FromRegister copies a register into a new settings object, and Clone copies all eight values.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.MN075.Device;

namespace TalneNex.MN075.Models;

public partial class Register4Settings : ObservableObject, IRegisterSettings
{
    /// <summary>
    /// The copy starts with the same eight values, but as a new object it has no
    /// change-notification subscribers.
    /// </summary>
    public Register4Settings Clone() => new()
    {
        PdEnable = PdEnable, XoValue = XoValue, PfdMode = PfdMode, CpValue = CpValue, DblEnable = DblEnable, Div2Enable = Div2Enable, RdrEnable = RdrEnable, RValue = RValue
    };

    public Device.IRegister ToRegister() => new Device.Register4()
    {
        PD = PdEnable, XO = XoValue, PFD = PfdMode, CP = CpValue, DBL = DblEnable, DIV2 = Div2Enable, RDR = RdrEnable, R = RValue
    };

    public static Register4Settings FromRegister(Device.Register4 register) => new()
    {
        PdEnable = register.PD, XoValue = register.XO, PfdMode = register.PFD, CpValue = register.CP, DblEnable = register.DBL,
        Div2Enable = register.DIV2, RdrEnable = register.RDR, RValue = register.R
    };

    IRegisterSettings IRegisterSettings.FromRegister(IRegister register)
    {
        // The explicit cast throws InvalidCastException for any IRegister that is not a Register4.
        return FromRegister((Device.Register4) register);
    }
    
    /// <summary>
    /// Each [ObservableProperty] field generates a public property, such as PdEnable, that raises
    /// change notifications. The initializers are defaults until FromRegister overwrites them.
    /// </summary>
    [ObservableProperty]
    private bool _pdEnable = false;

    [ObservableProperty] private uint _xoValue = 0;

    [ObservableProperty] private PFD _pfdMode = PFD.On;

    [ObservableProperty] private uint _cpValue = 4;

    [ObservableProperty] private bool _dblEnable = false;

    [ObservableProperty] private bool _div2Enable = false;

    [ObservableProperty] private bool _rdrEnable = false;

    [ObservableProperty] private uint _rValue = 5;
    
}
