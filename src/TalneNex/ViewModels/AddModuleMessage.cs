/*
 * Carries the module description a user picked, wrapped as the message's Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using TalneNex.Core;

namespace TalneNex.ViewModels;

public sealed class AddModuleMessage(ModuleInfo moduleInfo) : ValueChangedMessage<ModuleInfo>(moduleInfo)
{
}
