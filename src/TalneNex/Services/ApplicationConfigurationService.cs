using System.IO;
using System.Text.Json;
using TalneNex.Configuration;
using TalneNex.Utils;

namespace TalneNex.Services;

/// <summary>
/// Loads the configuration from its JSON file (a missing file gives the defaults) and saves it back.
/// </summary>
public class ApplicationConfigurationService
{
    public const string FileName = "configuration.json";

    private readonly string _path;

    public ApplicationConfigurationService(string path)
    {
        _path = path;
        Configuration = File.Exists(path)
            ? JsonSerializer.Deserialize<ApplicationConfiguration>(File.ReadAllText(path), JsonOptionsConstants.Options)!
            : new ApplicationConfiguration();
    }

    public ApplicationConfiguration Configuration { get; }

    public void Save() => File.WriteAllText(_path, JsonSerializer.Serialize(Configuration, JsonOptionsConstants.Options));
}
