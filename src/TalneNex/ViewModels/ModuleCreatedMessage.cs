/*
 * Carries a newly created Module as the message's Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using TalneNex.Core;

namespace TalneNex.ViewModels;

public sealed class ModuleCreatedMessage(Module module) : ValueChangedMessage<Module>(module)
{
}
