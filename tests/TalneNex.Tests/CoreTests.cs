/*
 * Checks three pieces of shared infrastructure without any module screen. Device options go
 * through their JSON models and are converted back against the live device list. The BinaryUtils
 * bit and byte helpers are checked directly. Attribute-driven command dispatch is checked together
 * with its argument reader and parser. Only the first test needs the running program from
 * TestProgram.Start; the others call the helpers directly.
 */
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Configuration;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Core.Utils;
using TalneNex.Utils;

namespace TalneNex.Tests;

public class CoreTests
{
    [AvaloniaFact]
    public async Task Saved_device_options_of_each_kind_come_back_as_that_kind()
    {
        using var services = await TestProgram.Start();
        var devices = services.GetRequiredService<IAvailableDevices>();
        DeviceOptions[] options =
        [
            new SpiDeviceOptions(devices.Spi[1], devices.Spi[1].Le[1]),
            new I2cDeviceOptions(devices.I2c[0], 0x50),
            new ParallelDeviceOptions([devices.Gpio[2], devices.Gpio[0]])
        ];

        // Options are serialized through ToJsonModel rather than directly. ConvertBack takes the
        // device list so the models resolve to the program's own bus and pin objects, which the
        // Same and SequenceEqual checks below rely on.
        var json = JsonSerializer.Serialize(options.Select(o => o.ToJsonModel()), JsonOptionsConstants.Options);
        var back = JsonSerializer.Deserialize<DeviceOptionsJsonModel[]>(json, JsonOptionsConstants.Options)!
            .Select(m => m.ConvertBack(devices)).ToArray();

        var spi = Assert.IsType<SpiDeviceOptions>(back[0]);
        Assert.Same(devices.Spi[1].Le[1], spi.LePin);
        var i2c = Assert.IsType<I2cDeviceOptions>(back[1]);
        Assert.Equal((devices.I2c[0], 0x50u), (i2c.I2cBus, i2c.I2cAddress));
        // Pin order survives the round trip: Gpio[2] stays before Gpio[0].
        Assert.True(Assert.IsType<ParallelDeviceOptions>(back[2]).Pins.SequenceEqual([devices.Gpio[2], devices.Gpio[0]]));
    }

    [Fact]
    public void Bit_fields_pack_into_words_and_bytes_msb_first()
    {
        uint word = 0xFFFF_0000;
        // Only the low 8 bits of 0x1AB, which are 0xAB, land in bits 4 to 11, so 0xFFFF0000
        // becomes 0xFFFF0AB0 with the upper half untouched.
        BinaryUtils.SetBits(ref word, 4, 8, 0x1AB);
        Assert.Equal(0xFFFF_0AB0u, word);
        Assert.Equal(0xABu, BinaryUtils.GetBits(word, 4, 8));
        BinaryUtils.SetBit(ref word, 31, false);
        Assert.False(BinaryUtils.GetBit(word, 31));

        ulong wide = 0;
        BinaryUtils.SetBits(ref wide, 40, 8, 0xC3);
        // Bits 40 to 47 are the top byte of a 48-bit value, so 0xC3 comes first of the six bytes.
        Assert.Equal([0xC3, 0, 0, 0, 0, 0], BinaryUtils.GetBytes48(wide));
        // After bit 31 is cleared the word is 0x7FFF0AB0, and GetBytes returns it most significant
        // byte first.
        Assert.Equal([0x7F, 0xFF, 0x0A, 0xB0], BinaryUtils.GetBytes(word));
        Assert.Equal(0b101, BinaryUtils.GetByte(true, false, true));
        // An odd number of hex digits is read as if a leading zero were present: "ABC" gives 0x0A,
        // 0xBC.
        Assert.Equal([0x0A, 0xBC], BinaryUtils.ConvertStringToByteSpan("ABC"));
        Assert.Equal("0ABC", BinaryUtils.ConvertToHexString([0x0A, 0xBC]));
    }

    [Fact]
    public void Commands_dispatch_by_whole_name_or_by_prefix_with_the_rest_as_argument()
    {
        var handler = new Handler();
        // modules_count is matched as its own command, not as the modules command with _count as
        // an argument.
        Assert.Equal("list", handler.Handle("modules"));
        Assert.Equal("count", handler.Handle("modules_count"));
        Assert.Equal("add:Gpio bus=1", handler.Handle("add_module Gpio bus=1"));
        // With a trailing space the message equals no command name and starts with no prefix
        // command, so nothing handles it and Handle returns null.
        Assert.Null(handler.Handle("modules "));

        var reader = new SimpleStringReader("Gpio  bus=1 le=2 x pins=3,5");
        Assert.Equal("Gpio", reader.ReadUntil(" "));
        // The rest still starts with a space left over from the double space. The parse copes with
        // that and drops x, which has no = sign.
        var args = CommandParser.Parse(reader.ReadToEnd());
        Assert.Equal(new Dictionary<string, string> { ["bus"] = "1", ["le"] = "2", ["pins"] = "3,5" }, args);
        // With no delimiter present, ReadUntil returns the whole string.
        Assert.Equal("Gpio", new SimpleStringReader("Gpio").ReadUntil(" "));
    }

    private class Handler : CommandHandlerBase<string>
    {
        public string? Handle(string message) => TryHandle(message, out var response) ? response : null;

        [Command("modules")] private string List() => "list";
        [Command("modules_count")] private string Count() => "count";
        /// <summary>
        /// The trailing space in the name makes this a prefix command whose handler receives
        /// everything after it.
        /// </summary>
        [Command("add_module ")] private string Add(string args) => "add:" + args;
    }
}
