/*
 * Internal contract for settings that convert to an IRegister and that can be rebuilt from one.
 */
using TalneNex.K1324MP10H4.Device;

namespace TalneNex.K1324MP10H4.Models;

internal interface IRegisterSettings
{
    IRegister ToRegister();

    IRegisterSettings FromRegister(IRegister register);
}
