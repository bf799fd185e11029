using System.ComponentModel.Composition;
using TalneNex.Core;

namespace TalneNex.Services;

/// <summary>
/// The plug-ins' factories, filled by MEF composition.
/// </summary>
public class ModulesCore
{
    [ImportMany]
    public IEnumerable<Lazy<ModuleFactory, IModuleMetadata>> Modules { get; set; } = [];
}
