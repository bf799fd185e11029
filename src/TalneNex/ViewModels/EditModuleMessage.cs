/*
 * Wraps an existing Module as Value; the message type alone marks the request.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using TalneNex.Core;

namespace TalneNex.ViewModels;

public sealed class EditModuleMessage(Module module) : ValueChangedMessage<Module>(module)
{
}
