using System.Collections.ObjectModel;

namespace TalneNex.Core.Devices;

/// <summary>
/// A pin of the control board: its name and its GPIO line number.
/// </summary>
public class BoardPin
{
    public string Name { get; set; } = "";
    public int Gpio { get; set; }
}

public class SpiBus
{
    public int Number { get; set; }
    public string Name { get; set; } = "";
    public BoardPin Mosi { get; set; } = new();
    public BoardPin Miso { get; set; } = new();
    public BoardPin Clk { get; set; } = new();
    public IReadOnlyList<SpiBusLe> Le { get; set; } = [];
}

/// <summary>
/// A module's select line on an SPI bus.
/// </summary>
public class SpiBusLe
{
    public int Number { get; set; }
    public string Name { get; set; } = "";
    public BoardPin Le { get; set; } = new();
    public ObservableCollection<Module> UsedBy { get; } = [];
}

public class I2cBus
{
    public int Number { get; set; }
    public string Name { get; set; } = "";
    public BoardPin SdaPin { get; set; } = new();
    public BoardPin SclPin { get; set; } = new();
    public Dictionary<uint, List<Module>> UsedAddresses { get; } = [];
}

public class ParallelPin
{
    public int Number { get; set; }
    public string Name { get; set; } = "";
    public BoardPin Pin { get; set; } = new();
    public ObservableCollection<Module> UsedBy { get; } = [];
}
