/*
 * Immutable record carrying one module entry, including an Action<Module> callback.
 */
using System.Text.Json;
using Avalonia.Media;
using TalneNex.Core;

namespace TalneNex.Services;

public record LoadedModule(
    ModuleInfo ModuleInfo,
    DeviceOptions DeviceOptions,
    string Reference,
    Color? Color,
    JsonElement? Data,
    bool Enabled,
    Action<Module> OnModuleCreated);
