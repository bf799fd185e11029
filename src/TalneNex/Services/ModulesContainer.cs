/*
 * Discovers module libraries through MEF, rebuilds the saved module list from configuration on a
 * background task, and tracks which SPI LePins, I2C addresses and GPIO pins each module occupies.
 * The constructor starts the load, and a continuation on the constructing thread's synchronization
 * context raises PropertyChanged for the status and result properties, so AvailableModules,
 * Modules and ModulesLoadingErrors stay null until that load finishes. Saved entries pass through
 * ValidateDeviceData, which resolves bus and pin numbers against IAvailableDevices and hands back
 * a callback that records the claim. Enable, disable, remove and option changes keep those claim
 * lists in step with each module's instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Configuration;
using TalneNex.Core;
using TalneNex.Core.Devices;
using TalneNex.Core.Services;
using TalneNex.Core.Utils;

namespace TalneNex.Services;

public class ModulesContainer : INotifyPropertyChanged
{
    private readonly IServiceProvider _serviceProvider;

    private readonly ApplicationConfigurationService _applicationConfigurationService;

    private readonly IAvailableDevices _availableDevices;

    private readonly IDialogService _dialogService;

    public static readonly string ExtensionsDirectoryName = "./";

    /// <summary>
    /// Epoch subtracted from the current UTC time in GetModuleReference, so the millisecond count,
    /// and with it the base-62 reference, stays short.
    /// </summary>
    private static readonly DateTime Year2023 = new(2023, 1, 1);

    /// <summary>
    /// Background load started by the constructor; IsCompleted, IsFaulted, Exception and the Task
    /// property all read this task, not the continuation.
    /// </summary>
    private Task _task;

    /// <summary>
    /// Continuation chained onto _task that raises the change notifications once the load ends,
    /// whether it succeeded or failed.
    /// </summary>
    private Task _taskCompleted;

    private ModuleInfo[] _availableModules;

    private ObservableCollection<Core.Module> _modules;

    /// <summary>
    /// Messages collected while the saved modules were loaded; entries that fail are left out of
    /// Modules and reported here instead of stopping the load.
    /// </summary>
    private string[] _modulesLoadingErrors;
    public event PropertyChangedEventHandler PropertyChanged;

    public ModulesContainer(IServiceProvider serviceProvider, ApplicationConfigurationService applicationConfigurationService,
        IAvailableDevices availableDevices, IDialogService dialogService)
    {
        _serviceProvider = serviceProvider;
        _applicationConfigurationService = applicationConfigurationService;
        _availableDevices = availableDevices;
        _dialogService = dialogService;

        // Captured before Task.Run so the continuation below runs on the constructing thread's
        // context, letting bound views receive PropertyChanged there. Without a current
        // synchronization context this call throws InvalidOperationException.
        var context = TaskScheduler.FromCurrentSynchronizationContext();
        _task = Task.Run(() =>
            {
                // A duplicate module Id makes GetAvailableModules throw, which faults _task; the
                // continuation then reports IsFaulted and Exception instead of the results.
                _availableModules = GetAvailableModules();
                var savedItems = _applicationConfigurationService.Configuration.Modules;
                // _modules is still null while this runs, so the clash check against already
                // loaded modules inside LoadModules is skipped on this first load.
                var modules = LoadModules(savedItems, out _modulesLoadingErrors);
                _modules = new ObservableCollection<Core.Module>(modules);
            }
        );

        _taskCompleted = _task.ContinueWith(t =>
            {
                OnPropertyChanged(nameof(IsCompleted));
                // Only the properties that changed are announced: a faulted load leaves
                // AvailableModules, Modules and ModulesLoadingErrors null, so they are not raised.
                if (t.IsFaulted)
                {
                    OnPropertyChanged(nameof(IsFaulted));
                    OnPropertyChanged(nameof(Exception));
                }
                else
                {
                    OnPropertyChanged(nameof(IsCompletedSuccessfully));
                    OnPropertyChanged(nameof(AvailableModules));
                    OnPropertyChanged(nameof(Modules));
                    OnPropertyChanged(nameof(ModulesLoadingErrors));
                }
            },
            CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, context);
    }

    public Task Task => _task;

    public bool IsCompleted => _task.IsCompleted;

    public bool IsCompletedSuccessfully => _task.IsCompletedSuccessfully;

    public bool IsFaulted => _task.IsFaulted;

    public AggregateException Exception => _task.Exception;

    public ModuleInfo[] AvailableModules => _availableModules;

    public ObservableCollection<Core.Module> Modules => _modules;

    public string[] ModulesLoadingErrors => _modulesLoadingErrors;

    /// <summary>
    /// Builds a MEF catalog of TalneNex.*.dll assemblies, lets ModulesCore receive the exported
    /// modules with their metadata, and wraps each in a ModuleInfo. Lookups elsewhere match saved
    /// entries by Id with FirstOrDefault, so Ids must be unique.
    /// </summary>
    private static ModuleInfo[] GetAvailableModules()
    {
        var catalog = new AggregateCatalog();
        // Only the existence check uses ExtensionsDirectoryName; the catalog scans the current
        // working directory for TalneNex.*.dll.
        if (Directory.Exists(ExtensionsDirectoryName))
        {
            var currentDir = Directory.GetCurrentDirectory();
            var directoryCatalog = new DirectoryCatalog(currentDir, "TalneNex.*.dll");
            catalog.Catalogs.Add(directoryCatalog);
        }

        var container = new CompositionContainer(catalog);
        var core = new ModulesCore();
        AttributedModelServices.ComposeParts(container, core);

        var modulesArray = core.Modules.Select(m => new ModuleInfo(m.Metadata, m.Value)).ToArray();

        // Groups by Id and keeps groups with more than one library; for example two libraries
        // sharing one Id yield (Id, 2) and the message lists that Id followed by "(2)".
        var duplicateIdModules = modulesArray.GroupBy(m => m.Id).Select(g => (g.Key, g.Count())).Where(m => m.Item2 > 1).ToList();
        if (duplicateIdModules.Any())
        {
            throw new Exception("Недопустимо наличие библиотек модулей с одинаковым Id. Модули: " +
                                string.Join(", ", duplicateIdModules.Select(m => $"{m.Item1} ({m.Item2})")));
        }

        return modulesArray;
    }

    /// <summary>
    /// Replaces the configured module list with a snapshot of the current Modules and persists it;
    /// Modules must already be loaded.
    /// </summary>
    public void SaveModules()
    {
        var savedItems = Modules.Select(ModuleSaveModel.FromModule).ToArray();
        _applicationConfigurationService.Configuration.Modules = savedItems;
        _applicationConfigurationService.Save();
    }

    /// <summary>
    /// The projection is lazy and is enumerated by the serializer itself, using the export options
    /// rather than the configuration's own serialization.
    /// </summary>
    public JsonElement ExportModules(IEnumerable<Core.Module> modules)
    {
        var savedItems = modules.Select(ModuleSaveModel.FromModule);
        return JsonSerializer.SerializeToElement(savedItems, ModuleSaveModel.ExportJsonOptions);
    }

    /// <summary>
    /// Malformed JSON throws from the deserializer; a literal null or an empty array returns no
    /// modules and no errors. Returned modules are not added to Modules.
    /// </summary>
    public Core.Module[] ImportModules(string json, out string[] errors)
    {
        errors = Array.Empty<string>();

        var savedItems = JsonSerializer.Deserialize<ModuleSaveModel[]>(json);
        if (savedItems == null || savedItems.Length == 0) return Array.Empty<Core.Module>();
        return LoadModules(savedItems, out errors);
    }

    /// <summary>
    /// Parses and validates without creating instances; the returned LoadedModule entries carry the
    /// claim callback for a later CreateModules call.
    /// </summary>
    public LoadedModule[] LoadModulesInfo(string json, out string[] errors)
    {
        errors = Array.Empty<string>();

        var savedItems = JsonSerializer.Deserialize<ModuleSaveModel[]>(json);
        if (savedItems == null || savedItems.Length == 0) return Array.Empty<LoadedModule>();
        return LoadModulesInfo(savedItems, out errors);
    }

    /// <summary>
    /// Two passes: every module is created and given its saved data first, and only then are claim
    /// callbacks run for enabled ones. If any creation throws, the exception leaves before any
    /// resource is claimed.
    /// </summary>
    public Core.Module[] CreateModules(IEnumerable<LoadedModule> loadedModules)
    {
        var result = loadedModules.Select(m =>
        {
            var module = CreateModule(m);
            if (m.Data is not null) module.Instance?.LoadData(m.Data.Value);
            return (module, m.OnModuleCreated);
        }).ToList();

        return result.Select(m =>
        {
            if (m.module.Enabled) m.OnModuleCreated.Invoke(m.module);
            return m.module;
        }).ToArray();
    }

    /// <summary>
    /// Turns saved entries into modules, skipping any whose Id is unknown, whose device options
    /// don't resolve, or whose construction throws, and reporting each skip in errors. It then
    /// renames references that clash within the batch and against the loaded Modules.
    /// </summary>
    private Core.Module[] LoadModules(ModuleSaveModel[] savedModules, out string[] errors)
    {
        var modules = new List<Core.Module>(savedModules.Length);
        var errorsList = new List<string>();
        var actions = new List<Action>();

        foreach (var data in savedModules)
        {
            var moduleInfo = _availableModules.FirstOrDefault(m => m.Id == data.Id);

            if (moduleInfo is null)
            {
                errorsList.Add("Не найден модуль с Id \"" + data.Id + "\"");
                continue;
            }

            if (ValidateDeviceData(data, moduleInfo, out var onSuccess))
            {
                try
                {
                    var newModule = CreateModule(moduleInfo, data);
                    if (data.Data is not null) newModule.Instance?.LoadData(data.Data.Value);
                    modules.Add(newModule);
                    // The callback is deferred rather than called here, and disabled modules get
                    // none, so only enabled modules appear in the used lists.
                    if (newModule.Enabled) actions.Add(() => onSuccess!(newModule));
                }
                catch (Exception e)
                {
                    errorsList.Add("Ошибка инициализации модуля " + moduleInfo.Title + ":\n" + e.ToShortString());
                }
            }
            else
            {
                errorsList.Add("Некорректная конфигурация устройства с Id \"" + data.Id + "\"");
            }
        }

        // Resources are claimed only after every saved module has been built, so a module that
        // fails to build never marks an SPI pin, I2C address or GPIO pin as used; a disabled module
        // claims them when it is enabled.
        foreach (var action in actions) action();

        // Pairwise check over the new batch; for references x, x, y the pair (0,1) matches and the
        // module at index 1 gets a fresh reference, the first keeps x.
        for (int i = 0; i < modules.Count; i++)
        {
            for (int j = i + 1; j < modules.Count; j++)
            {
                if (modules[i].Reference == modules[j].Reference)
                {
                    var newReference = GetModuleReference();
                    errorsList.Add($"Ссылки на модули {
                        modules[i].Info.KitPartNumberOrId} и {
                        modules[j].Info.KitPartNumberOrId} совпадают ({
                        modules[i].Reference}), ссылка на второй модуль изменена на {
                        newReference}");
                    modules[j].Reference = newReference;
                }
            }
        }

        // Compares each incoming module with those already in Modules; on a match the incoming one
        // is renamed, so existing references stay stable.
        for (int i = 0; i < modules.Count; i++)
        {
            for (int j = 0; j < Modules?.Count; j++)
            {
                if (modules[i].Reference == Modules[j].Reference)
                {
                    var newReference = GetModuleReference();
                    errorsList.Add($"Ссылки на модули {
                        modules[i].Info.KitPartNumberOrId} и {
                        Modules[j].Info.KitPartNumberOrId} совпадают ({
                        modules[i].Reference}), ссылка на добавляемый модуль изменена на {
                        newReference}");
                    modules[i].Reference = newReference;
                }
            }
        }

        errors = errorsList.ToArray();
        return modules.ToArray();
    }

    /// <summary>
    /// Same validation as LoadModules but no instance is built and no clash renaming is done; a
    /// missing Enabled value counts as enabled.
    /// </summary>
    private LoadedModule[] LoadModulesInfo(ModuleSaveModel[] savedModules, out string[] errors)
    {
        var modules = new List<LoadedModule>(savedModules.Length);
        var errorsList = new List<string>();

        foreach (var data in savedModules)
        {
            var moduleInfo = _availableModules.FirstOrDefault(m => m.Id == data.Id);

            if (moduleInfo is null)
            {
                errorsList.Add("Не найден модуль с Id \"" + data.Id + "\"");
                continue;
            }

            if (ValidateDeviceData(data, moduleInfo, out var onSuccess))
            {
                modules.Add(
                    new LoadedModule(moduleInfo, data.DeviceOptions.ConvertBack(_availableDevices),
                        data.Reference, data.Color, data.Data, data.Enabled != false, onSuccess));
            }
            else
            {
                errorsList.Add("Некорректная конфигурация устройства с Id \"" + data.Id + "\"");
            }
        }

        errors = errorsList.ToArray();
        return modules.ToArray();
    }

    /// <summary>
    /// Checks that the saved options match the module's interface type and name hardware that
    /// exists, and on success returns a closure over the resolved bus or pins that records a module
    /// as their user. Unknown interface types fail.
    /// </summary>
    private bool ValidateDeviceData(ModuleSaveModel data, ModuleInfo moduleInfo,
        [NotNullWhen(returnValue: true)] out Action<Core.Module>? onSuccess)
    {
        onSuccess = null;
        if (moduleInfo.InterfaceType == InterfaceType.Spi)
        {
            if (data.DeviceOptions is not SpiDeviceOptionsJsonModel options) return false;
            var spiBus = _availableDevices.Spi.FirstOrDefault(b => b.Number == options.SpiBus);
            var le = spiBus?.Le.FirstOrDefault(l => l.Number == options.LePin);
            if (le == null) return false;

            onSuccess = module => { le.UsedBy.Add(module); };

            return true;
        }
        else if (moduleInfo.InterfaceType == InterfaceType.I2C)
        {
            if (data.DeviceOptions is not I2cDeviceOptionsJsonModel options) return false;
            var bus = _availableDevices.I2c.FirstOrDefault(b => b.Number == options.I2cBus);
            if (bus is null) return false;
            // I2C addresses are 7-bit, so anything above 0x7F (127) is rejected.
            if (options.I2cAddress > 0x7F) return false;

            onSuccess = module =>
            {
                // Modules sharing an address are kept in one list per address, created on first
                // use.
                if (!bus.UsedAddresses.TryGetValue(options.I2cAddress, out var modules))
                    modules = bus.UsedAddresses[options.I2cAddress] = new List<Core.Module>();
                modules.Add(module);
            };

            return true;
        }
        else if (moduleInfo.InterfaceType == InterfaceType.Parallel)
        {
            if (data.DeviceOptions is not ParallelDeviceOptionsJsonModel options) return false;

            var pins = options.Pins.Select(pin =>
                _availableDevices.Gpio.FirstOrDefault(aPin => aPin.Number == pin)).ToArray();

            // A single unknown pin number rejects the whole entry.
            if (pins.Any(p => p == null)) return false;

            onSuccess = module =>
            {
                foreach (var pin in pins)
                {
                    pin!.UsedBy.Add(module);
                }
            };

            return true;
        }
        else if (moduleInfo.InterfaceType == InterfaceType.None)
        {
            // Modules without an interface occupy nothing, so the claim callback does nothing.
            onSuccess = _ => {};
            return true;
        }

        return false;
    }

    /// <summary>
    /// Produces a base-62 string of milliseconds since the epoch. Sleeping 1 ms while holding the
    /// lock makes the next caller read a later clock value, so references made one after another in
    /// this process differ.
    /// </summary>
    private string GetModuleReference()
    {
        lock (this)
        {
            var id = ConvertToBase62((long)(DateTime.UtcNow - Year2023).TotalMilliseconds);
            Thread.Sleep(1);
            return id;
        }
    }

    public Core.Module CreateModule(ModuleInfo moduleInfo, ModuleSaveModel model)
    {
        return CreateModule(
            moduleInfo,
            model.DeviceOptions.ConvertBack(_availableDevices),
            model.Reference,
            model.Color,
            model.Data,
            model.Enabled != false);
    }

    public Core.Module CreateModule(LoadedModule loadedModule) =>
        CreateModule(loadedModule.ModuleInfo, loadedModule.DeviceOptions, loadedModule.Reference,
            loadedModule.Color, loadedModule.Data, loadedModule.Enabled);

    /// <summary>
    /// A null reference gets a freshly generated one; the other values go straight to
    /// ModuleInfo.Create.
    /// </summary>
    public Core.Module CreateModule(ModuleInfo moduleInfo, DeviceOptions deviceOptions,
        string? reference = null,
        Color? color = null,
        JsonElement? data = null,
        bool enabled = true)
    {
        reference ??= GetModuleReference();
        return moduleInfo.Create(_serviceProvider, deviceOptions, reference, color, data, enabled);
    }

    /// <summary>
    /// Undoes what AddModuleDeviceOptionsToUsed or a claim callback recorded, reading the resolved
    /// options stored on the module.
    /// </summary>
    public void RemoveModuleDeviceOptionsFromUsed(Core.Module module)
    {
        if (module.DeviceOptions is SpiDeviceOptions spiDeviceOptions)
        {
            spiDeviceOptions.LePin.UsedBy.Remove(module);
        }
        else if (module.DeviceOptions is I2cDeviceOptions i2cDeviceOptions)
        {
            i2cDeviceOptions.I2cBus.UsedAddresses[i2cDeviceOptions.I2cAddress].Remove(module);
        }
        else if (module.DeviceOptions is ParallelDeviceOptions parallelDeviceOptions)
        {
            foreach (var pin in parallelDeviceOptions.Pins) pin.UsedBy.Remove(module);
        }
    }

    /// <summary>
    /// Records the module as a user of the resources its resolved options name; for I2C, the list
    /// for the address is created if it does not exist yet.
    /// </summary>
    public void AddModuleDeviceOptionsToUsed(Core.Module module)
    {
        if (module.DeviceOptions is SpiDeviceOptions spiDeviceOptions)
        {
            spiDeviceOptions.LePin.UsedBy.Add(module);
        }
        else if (module.DeviceOptions is I2cDeviceOptions i2cDeviceOptions)
        {
            if (!i2cDeviceOptions.I2cBus.UsedAddresses.TryGetValue(i2cDeviceOptions.I2cAddress, out var modules))
                modules = i2cDeviceOptions.I2cBus.UsedAddresses[i2cDeviceOptions.I2cAddress] = new List<Core.Module>();
            modules.Add(module);
        }
        else if (module.DeviceOptions is ParallelDeviceOptions parallelDeviceOptions)
        {
            foreach (var pin in parallelDeviceOptions.Pins) pin.UsedBy.Add(module);
        }
    }

    /// <summary>
    /// Swaps the instance for one built with new options, carrying the saved data across. If
    /// creating or loading the new instance fails, the partial instance is disposed, the old one is
    /// recreated from the old options when it was already disposed, and the exception is rethrown
    /// with DeviceOptions and claims unchanged.
    /// </summary>
    public void ChangeModuleDeviceOptions(Core.Module module, DeviceOptions newDeviceOptions)
    {
        var data = module.Instance?.SaveData();
        var oldDeviceOptions = module.DeviceOptions;

        ModuleInstance? newInstance = null;
        bool disposed = false;

        try
        {
            if (module.Instance is IDisposable disposable)
            {
                disposable.Dispose();
                disposed = true;
            }

            newInstance = module.Info.Factory.CreateInstance(_serviceProvider, newDeviceOptions);
            if (data is not null) newInstance.LoadData(data.Value);
        }
        catch (Exception)
        {
            if (newInstance is IDisposable disposable) disposable.Dispose();

            if (disposed)
            {
                var instance = module.Info.Factory.CreateInstance(_serviceProvider, oldDeviceOptions);
                if (data is not null) instance.LoadData(data.Value);
                module.Instance = instance;
            }

            throw;
        }

        // The old claims are released first: RemoveModuleDeviceOptionsFromUsed reads
        // module.DeviceOptions, so it must still hold the old options.
        RemoveModuleDeviceOptionsFromUsed(module);

        module.DeviceOptions = newDeviceOptions;

        AddModuleDeviceOptionsToUsed(module);

        module.Instance = newInstance;
    }

    /// <summary>
    /// The instance's data is saved into module.Data before disposal so EnableModule can restore
    /// it; the module's claims are released as well.
    /// </summary>
    public void DisableModule(Core.Module module)
    {
        module.Data = module.Instance.SaveData();
        if (module.Instance is IDisposable disposable) disposable.Dispose();
        RemoveModuleDeviceOptionsFromUsed(module);
        module.Instance = null!; //Обязательно указывать null, чтобы отчистить ссылку на старое устройство
        module.Enabled = false;
    }

    /// <summary>
    /// Rebuilds the instance from the stored options and data, then claims the resources again; if
    /// creation or LoadData throws, nothing is claimed and the module stays disabled.
    /// </summary>
    public void EnableModule(Core.Module module)
    {
        var instance = module.Info.Factory.CreateInstance(_serviceProvider, module.DeviceOptions);
        if (module.Data is not null) instance.LoadData(module.Data.Value);
        AddModuleDeviceOptionsToUsed(module);
        module.Instance = instance;
        module.Enabled = true;
    }

    public void ToggleModuleEnabled(Core.Module module)
    {
        if (module.Enabled) DisableModule(module);
        else EnableModule(module);
    }

    public Core.Module? Find(string referenceOrIndex)
    {
        if (referenceOrIndex[0] == '@')
        {
            referenceOrIndex = referenceOrIndex[1..];
        }

        var module = Modules.FirstOrDefault(m => m.Reference == referenceOrIndex);
        if (module is not null) return module;
        
        if (int.TryParse(referenceOrIndex, out int index))
        {
            if (index >= 0 && index < Modules.Count)
            {
                return Modules[index];
            }
        }

        return null;
    }

    /// <summary>
    /// Disposes the instance, releases its claims and drops it from Modules; the configuration is
    /// unchanged until SaveModules runs.
    /// </summary>
    public void Remove(Core.Module module)
    {
        if (module.Instance is IDisposable disposable) disposable.Dispose();
        RemoveModuleDeviceOptionsFromUsed(module);
        Modules.Remove(module);
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Emits digits least significant first, then reverses them; for 62 the loop appends '0' then
    /// '1', giving "10".
    /// </summary>
    private static string ConvertToBase62(long value)
    {
        var builder = new StringBuilder((int)Math.Log10(value));
        const string base62Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        while (value > 0)
        {
            builder.Append(base62Chars[(int)(value % 62)]);
            value /= 62;
        }

        return ReverseString(builder.ToString());
    }

    private static string ReverseString(string originalString)
    {
        char[] resultArray = new char[originalString.Length];

        for (int i = originalString.Length - 1; i > -1; i--)
            resultArray[originalString.Length - i - 1] = originalString[i];
        return new string(resultArray);
    }
};
