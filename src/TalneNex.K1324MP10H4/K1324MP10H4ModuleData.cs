/*
 * Groups the settings of registers 0 through 9 into one object. The modules deserialize it in
 * LoadData, register it in their containers and serialize it in SaveData.
 */
namespace TalneNex.K1324MP10H4;

public class K1324MP10H4ModuleData
{
    /// <summary>
    /// All ten properties are required and init-only, so an object initializer must set each one,
    /// and System.Text.Json rejects JSON that lacks any of them.
    /// </summary>
    public required Models.Register0Settings Register0Settings { get; init; }

    public required Models.Register1Settings Register1Settings { get; init; }
    
    public required Models.Register2Settings Register2Settings { get; init; }
    public required Models.Register3Settings Register3Settings { get; init; }
    public required Models.Register4Settings Register4Settings { get; init; }
    public required Models.Register5Settings Register5Settings { get; init; }
    public required Models.Register6Settings Register6Settings { get; init; }
    public required Models.Register7Settings Register7Settings { get; init; }
    public required Models.Register8Settings Register8Settings { get; init; }
    public required Models.Register9Settings Register9Settings { get; init; }
}
