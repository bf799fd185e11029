/*
 * Message asking the configuration view to switch page. The model constructors also carry the item
 * to edit and pick its page, while the value-only constructor leaves Element null, which ConfigVM
 * reads as a request for the list page.
 */
namespace TalneNex.Tortarex.ViewModels;

using System.Diagnostics.CodeAnalysis;

using CommunityToolkit.Mvvm.Messaging.Messages;

public sealed class ConfigPageChangeMessage : ValueChangedMessage<ConfigPages>
{
    public ConfigPageChangeMessage(ConfigPages value) :base(value)
    {
    }

    public ConfigPageChangeMessage(Models.Channel channel) : base(ConfigPages.Channels) => Element = channel;
    public ConfigPageChangeMessage(Models.Configuration configuration) : base(ConfigPages.Configurations) => Element = configuration;
    public ConfigPageChangeMessage(Models.Filter filter) : base(ConfigPages.Filters) => Element = filter;

    [NotNull] public object? Element { get; }
}
