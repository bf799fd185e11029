/*
 * Builds a ChannelConfigPageVM for a given channel: the channel is passed explicitly, and any
 * other constructor arguments are resolved from the service provider.
 */
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Tortarex.Models;
using System;

namespace TalneNex.Tortarex.ViewModels;

public class ChannelConfigPageVMFactory
{
    private readonly IServiceProvider _services;

    public ChannelConfigPageVMFactory(IServiceProvider services) => _services = services;

    public ChannelConfigPageVM CreateInstance(Channel channel) => ActivatorUtilities.CreateInstance<ChannelConfigPageVM>(_services, channel);
}
