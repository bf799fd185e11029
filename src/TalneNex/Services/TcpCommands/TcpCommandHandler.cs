/*
 * Turns text commands received over TCP into module operations and encoded responses. Handle first
 * checks for the ">index command" or ">@reference command" form and forwards the command text to
 * that module's instance. Any other message goes to the base class's TryHandle, and the methods
 * marked with Command attributes implement the named commands such as modules, add_module or
 * remove_modules. All of them read and change the shared ModulesContainer, and the add path also
 * checks the requested buses, le numbers, addresses and pins against IAvailableDevices. A null
 * response from either path becomes an UnknownCommand result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Messaging;
using TalneNex.Configuration;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Core.Utils;
using TalneNex.Utils;
using TalneNex.ViewModels;

namespace TalneNex.Services.TcpCommands;

public partial class TcpCommandHandler(ModulesContainer modulesContainer, IAvailableDevices availableDevices)
    : CommandHandlerBase<TcpCommandResponse>
{
    /// <summary>
    /// Reference lists for export_modules and remove_modules may be separated by spaces, commas or
    /// both, and the empty entries left by runs like ", " are dropped.
    /// </summary>
    private static readonly char[] Separators = [' ', ','];

    public byte[] Handle(string message)
    {
        TcpCommandResponse? response = null;

        // For example, ">2 reset" gives moduleReference "2" and command "reset", and ">@fan1
        // reset" gives "@fan1". A space and a non-empty command are required, so ">2" alone does
        // not match and falls through to TryHandle.
        var moduleCommandMatch = ModuleCommandRegex().Match(message);

        if (moduleCommandMatch.Success)
        {
            Module? module = null;
            var moduleReference = moduleCommandMatch.Groups["moduleReference"].Value;

            // Only an upper bound is checked because \d+ has no sign. A digit string too long for
            // int fails TryParse and is then looked up as a reference instead.
            if (int.TryParse(moduleReference, out var moduleIndex))
            {
                if (moduleIndex < modulesContainer.Modules.Count) module = modulesContainer.Modules[moduleIndex];
            }
            else
            {
                // The regex keeps the leading @, but Reference values are compared without it.
                moduleReference = moduleReference.TrimStart('@');

                module = modulesContainer.Modules
                    .FirstOrDefault(m => m.Reference == moduleReference);
            }

            if (module is null) return TcpCommandResult.ModuleNotFound("Module not found");

            var command = moduleCommandMatch.Groups["command"].Value;

            // A module with no Instance, or an instance that returns null, leaves response null,
            // and it ends as UnknownCommand below.
            response = module.Instance?.HandleTcpCommand(command);
        }
        else
        {
            TryHandle(message, out response);
        }

        return response ?? TcpCommandResult.UnknownCommand("Unknown command");
    }

    /// <summary>
    /// The command group runs to the end of the message, so it can contain spaces for the module to
    /// parse.
    /// </summary>
    [GeneratedRegex(@"^>(?<moduleReference>\d+|@\w+) (?<command>.+)$")]
    private static partial Regex ModuleCommandRegex();

    [Command("modules")]
    private TcpCommandResponse ModulesCommand()
    {
        // Unlike the other commands, this returns the serialized JSON array directly and does not
        // wrap it in TcpCommandResult.Ok.
        return JsonSerializer.Serialize(modulesContainer.Modules.Select(m =>
            new ModuleInfo(
                m.Info.Id,
                m.Reference,
                m.Enabled,
                m.Color,
                m.DeviceOptions.ToJsonModel()
            )), JsonOptionsConstants.Options);
    }

    [Command("available_modules")]
    private TcpCommandResponse AvailableModulesCommand()
    {
        return TcpCommandResult.Ok("Ok", modulesContainer.AvailableModules);
    }

    [Command("show_module ")]
    private TcpCommandResponse ShowModuleCommand(string moduleRef)
    {
        var module = modulesContainer.Find(moduleRef);
        if (module is null) return TcpCommandResult.ModuleNotFound("Module not found");

        // The message reaches whatever recipients are registered on the default messenger. Ok is
        // returned whether or not any of them receives it.
        WeakReferenceMessenger.Default.Send(new SelectModuleMessage(module));

        return TcpCommandResult.Ok("Ok");
    }

    [Command("add_module ")]
    private TcpCommandResponse AddModuleCommand(string rawArgs)
    {
        var argsReader = new SimpleStringReader(rawArgs);

        // The first token up to a space is the module id. The remainder goes to CommandParser and
        // is read as named values such as bus, le, address and pins.
        var moduleId = argsReader.ReadUntil(" ").ToString();
        var moduleInfo = modulesContainer.AvailableModules.FirstOrDefault(m => m.Id == moduleId);

        if (moduleInfo is null) return TcpCommandResult.ModuleNotFound("Module not found");

        var args = CommandParser.Parse(argsReader.ReadToEnd().ToString());

        DeviceOptions? options = null;

        switch (moduleInfo.InterfaceType)
        {
            case InterfaceType.Spi:
            {
                // A missing value and a non-numeric value both become null, so they produce the
                // same missing-arguments error.
                var spiBus = args.TryGetValue("bus", out var busValue) && int.TryParse(busValue, out var bus)
                    ? (int?)bus
                    : null;

                var spiLe = args.TryGetValue("le", out var leValue) && int.TryParse(leValue, out var le)
                    ? (int?)le
                    : null;

                if (spiBus is null || spiLe is null)
                {
                    return TcpCommandResult.InvalidArguments("Arguments bus or le are missing.");
                }

                var spiBusDevice = availableDevices.Spi.FirstOrDefault(b => b.Number == spiBus);

                var spiLeDevice = spiBusDevice?.Le.FirstOrDefault(l => l.Number == spiLe);

                // A null le device means either the bus or the le number is unknown. The message
                // names the bus only when the bus lookup itself failed, so bus 0 present with no
                // le 5 gives "Spi le with this number does not exist."
                if (spiLeDevice is null)
                {
                    return TcpCommandResult.InvalidArguments(
                        $"Spi {(spiBusDevice is null ? "bus" : "le")} with this number does not exist.");
                }

                options = new SpiDeviceOptions(spiBusDevice, spiLeDevice);
                break;
            }

            case InterfaceType.I2C:
            {
                var i2cBus = args.TryGetValue("bus", out var busValue) && int.TryParse(busValue, out var bus)
                    ? (int?)bus
                    : null;

                var i2cAddress = args.TryGetValue("address", out var addressValue) &&
                                 int.TryParse(addressValue, out var address)
                    ? (int?)address
                    : null;

                if (i2cBus is null || i2cAddress is null)
                {
                    return TcpCommandResult.InvalidArguments("Arguments bus or address are missing.");
                }

                // 0 to 127 is the 7-bit I2C address range. Because this check runs first, the cast
                // to uint below never sees a negative value.
                if (i2cAddress is < 0 or > 127) return TcpCommandResult.InvalidArguments("I2C address must be >= 0 and <= 127.");

                var i2cDevice = availableDevices.I2c.FirstOrDefault(b => b.Number == i2cBus);

                if (i2cDevice is null) return TcpCommandResult.InvalidArguments("I2C bus with this number does not exist.");

                options = new I2cDeviceOptions(i2cDevice, (uint)i2cAddress.Value);
                break;
            }

            case InterfaceType.Parallel:
            {
                if (!args.TryGetValue("pins", out var pinsValue))
                    return TcpCommandResult.InvalidArguments("The pins argument is missing.");

                // Distinct runs after parsing, so "3,3,5" becomes [3, 5] and repeated bad entries
                // collapse to one null. Any entry that does not parse, such as in "3,x", fails the
                // whole command.
                var pinNumberParseResults = pinsValue.Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => int.TryParse(p, out var pin) ? (int?)pin : null).Distinct().ToList();

                if (pinNumberParseResults.Any(p => p is null))
                    return TcpCommandResult.InvalidArguments($"Invalid arguments");

                var pins = pinNumberParseResults
                    .Select(p => availableDevices.Gpio.FirstOrDefault(g => g.Number == p)).ToList();

                if (pins.Any(p => p is null))
                {
                    // Zip pairs each lookup result with the pin number it came from. With pins 3
                    // and 99 where only 3 is available, the message reads "Invalid pin numbers:
                    // 99."
                    var incorrectPins = pins.Zip(pinNumberParseResults)
                        .Where(p => p.First is null).Select(p => p.Second);
                    return TcpCommandResult.InvalidArguments($"Invalid pin numbers: {string.Join(", ", incorrectPins)}.");
                }

                options = new ParallelDeviceOptions(pins);
                break;
            }
        }

        // The switch builds options only for Spi, I2C and Parallel. Any other interface type
        // except None is rejected here, while None goes on with null options.
        if (options is null && moduleInfo.InterfaceType != InterfaceType.None)
            return TcpCommandResult.InvalidArguments("Invalid arguments");

        try
        {
            // This method adds the module to Modules only after CreateModule and
            // AddModuleDeviceOptionsToUsed both return. An exception from either skips the Add and
            // is reported as ExecutionError.
            var module = modulesContainer.CreateModule(moduleInfo, options);

            modulesContainer.AddModuleDeviceOptionsToUsed(module);

            modulesContainer.Modules.Add(module);

            // The reply carries the new module's id and reference so the client can address it in
            // later ">@reference" commands.
            return TcpCommandResult.Ok("Ok", new
            {
                module.Info.Id,
                module.Reference
            });
        }
        catch (Exception ex)
        {
            return TcpCommandResult.ExecutionError(ex.ToShortString());
        }
    }

    [Command("import_modules ")]
    private TcpCommandResponse AddModuleFromJsonCommand(string json)
    {
        try
        {
            // Import can partly succeed: the modules that imported are added and returned, and
            // per-module problems come back in ImportErrors without failing the command.
            var modules = modulesContainer.ImportModules(json,
                out var importErrors);

            foreach (var module in modules)
                modulesContainer.Modules.Add(module);

            return TcpCommandResult.Ok("Ok", new
            {
                Modules = modules.Select(m => new
                {
                    m.Info.Id,
                    m.Reference
                }),
                ImportErrors = importErrors
            });
        }
        catch (JsonException ex)
        {
            // Malformed JSON is reported as invalid arguments, and any other failure falls to the
            // ExecutionError branch.
            return TcpCommandResult.InvalidArguments(ex.ToShortString());
        }
        catch (Exception ex)
        {
            return TcpCommandResult.ExecutionError(ex.ToShortString());
        }
    }

    [Command("export_modules ")]
    private TcpCommandResponse ExportModulesCommand(string references)
    {
        // Empty references export an empty list and "*" exports every module. Any unknown
        // reference stops the export with a not-found result.
        if (!TryParseModuleReferences(references, out var modules, out var errorResult)) return errorResult;

        var exportResult = modulesContainer.ExportModules(modules);

        return TcpCommandResult.Ok("Ok", exportResult);
    }

    [Command("modules_count")]
    private TcpCommandResponse ModulesCountCommand()
    {
        // The anonymous object serializes as a single Count property.
        return TcpCommandResult.Ok("Ok", new { modulesContainer.Modules.Count });
    }

    [Command("remove_modules ")]
    private TcpCommandResponse RemoveModulesCommand(string references)
    {
        // Resolution is all-or-nothing, so if any reference is unknown nothing is removed.
        if (!TryParseModuleReferences(references, out var modules, out var errorResult)) return errorResult;

        // For "*" this iterates a copy of modulesContainer.Modules, from which Remove deletes.
        foreach (var module in modules)
        {
            modulesContainer.Remove(module);
        }

        // modules is the resolved list, not the container, so the count and list still describe
        // what was removed.
        return TcpCommandResult.Ok($"Ok. Removed {modules.Count} modules.", new
        {
            RemovedModules = modules.Select(m => new
            {
                m.Info.Id, m.Reference
            })
        });
    }

    /// <summary>
    /// Parse modules references
    /// </summary>
    /// <param name="references">Comma separated list of module references</param>
    /// <param name="modules">The list of found modules</param>
    /// <param name="errorResult">TCP command Not Found result if any module is not found</param>
    /// <returns>True if all modules are found, otherwise False</returns>
    private bool TryParseModuleReferences(string references, [NotNullWhen(true)] out IList<Module>? modules, [NotNullWhen(false)] out TcpCommandResult? errorResult)
    {
        // Trimming first lets " * " act as the wildcard and turns whitespace-only input into the
        // empty case.
        references = references.Trim();
        modules = null;
        errorResult = null;

        if (string.IsNullOrWhiteSpace(references))
        {
            modules = [];
            return true;
        }

        if (references == "*")
        {
            // ToList takes a snapshot, so callers can remove from the container while iterating.
            modules = modulesContainer.Modules.ToList();
            return true;
        }

        // Each entry keeps its original text next to the result of Find so that unknown ones can
        // be named. For example, "a,b c" with b unknown gives "Modules b not found". Duplicate
        // references are not collapsed.
        var modulesWithReferences = references.Split(Separators, StringSplitOptions.RemoveEmptyEntries)
            .Select(r => (Reference: r, Module: modulesContainer.Find(r)))
            .ToList();

        var notFoundModules = modulesWithReferences.Where(m => m.Module is null).ToList();

        if (notFoundModules.Count > 0)
        {
            errorResult = TcpCommandResult.ModuleNotFound(
                $"Modules {string.Join(", ", notFoundModules.Select(m => m.Reference))} not found");

            return false;
        }

        // The null-forgiving operator holds here because every entry passed the not-found check
        // above.
        modules = modulesWithReferences.Select(m => m.Module).ToList()!;
        return true;
    }

    /// <summary>
    /// Shape of each entry in the modules command's JSON. Color goes through ColorJsonConverter and
    /// is left out when null.
    /// </summary>
    private record ModuleInfo(
        string Id,
        string Reference,
        bool Enabled,
        [property: JsonConverter(typeof(ColorJsonConverter))]
        [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        Color? Color,
        DeviceOptionsJsonModel? DeviceOptions
    );
}
