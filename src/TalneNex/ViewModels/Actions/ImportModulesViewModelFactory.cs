/*
 * Holds the services ImportModulesViewModel needs, so callers supply only the loaded modules, and
 * each call returns a new view model that shares the same tools and container.
 */
using TalneNex.Core.Services;
using TalneNex.Services;

namespace TalneNex.ViewModels.Actions;

public class ImportModulesViewModelFactory
{
    private readonly IModuleTools _moduleTools;
    private readonly ModulesContainer _modulesContainer;

    public ImportModulesViewModelFactory(IModuleTools moduleTools, ModulesContainer modulesContainer)
    {
        _moduleTools = moduleTools;
        _modulesContainer = modulesContainer;
    }

    public ImportModulesViewModel CreateInstance(LoadedModule[] loadedModules) =>
        new(_moduleTools, _modulesContainer, loadedModules);
}
