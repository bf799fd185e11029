/*
 * Converts between editable settings and a built register, both ways.
 */
namespace RegisterFactoryLibrary.RegisterSettings;

using RegisterFactoryLibrary.Registers;

public interface IRegisterSettings
{
    IRegister ToRegister();
    IRegisterSettings FromRegister(IRegister register);
}
