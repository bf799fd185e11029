/*
 * Builds the configuration view model that matches a module's interface type, giving each one the
 * same shared container, tools and available devices.
 */
using System;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Services;

namespace TalneNex.ViewModels.ModuleConfiguration;

public class ModuleConfigurationViewModelFactory
{
	private readonly IModuleTools _moduleTools;
	private readonly ModulesContainer _modulesContainer;
    private readonly IAvailableDevices _availableDevices;


    public ModuleConfigurationViewModelFactory(IModuleTools moduleTools, ModulesContainer modulesContainer, IAvailableDevices availableDevices)
	{
		_moduleTools = moduleTools;
		_modulesContainer = modulesContainer;
        _availableDevices = availableDevices;
    }

	public ModuleConfigurationViewModel CreateInstance(Module module)
	{
		// SPI, I2C and Parallel each map to their own view model; any other interface type throws
		// ArgumentOutOfRangeException, so a new interface type needs its own case here.
		return module.Info.InterfaceType switch
		{
			InterfaceType.Spi => new SpiModuleConfigurationViewModel(module, _modulesContainer, _moduleTools, _availableDevices),
			InterfaceType.I2C => new I2cModuleConfigurationViewModel(module, _modulesContainer, _moduleTools, _availableDevices),
			InterfaceType.Parallel => new ParallelModuleConfigurationViewModel(module, _modulesContainer, _moduleTools, _availableDevices),
			_ => throw new ArgumentOutOfRangeException()
		};
	}
}
