/*
 * Builds a ConfigurationConfigPageVM for a given configuration: the configuration is passed
 * explicitly, and any remaining constructor arguments come from the service provider.
 */
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Tortarex.Models;
using System;

namespace TalneNex.Tortarex.ViewModels;

public class ConfigurationConfigPageVMFactory
{
    private readonly IServiceProvider _services;

    public ConfigurationConfigPageVMFactory(IServiceProvider services) => _services = services;

    public ConfigurationConfigPageVM CreateInstance(Configuration configuration) => ActivatorUtilities.CreateInstance<ConfigurationConfigPageVM>(_services, configuration);
}
