/*
 * Builds register layouts from named segments and checks three things: how the segments pack into
 * bytes, that a clone shares no segment with its source, and that a layout survives a
 * System.Text.Json round trip with its id, segment order, segment types and values.
 */
using System.Text.Json;
using RegisterFactoryLibrary.DataSegments;
using RegisterFactoryLibrary.RegisterSettings;

namespace TalneNex.Tests;

public class RegisterFactoryLibraryTests
{
    private static RegisterSettings Layout()
    {
        // Layout packs 2+1+5+4+20 = 32 bits. ADDR 2 goes in bits 1:0 and FLAG in bit 2. VALUE 0xFF
        // is cut to 0x1F in bits 7:3, SIGNED -1 is cut to 0xF in bits 11:8, and WIDE fills bits
        // 31:12. Together that is 0xABCDEFFE.
        var settings = new RegisterSettings(2);
        settings.AddSegment("ADDR", new UIntDataSegment(2, 2));
        settings.AddSegment("FLAG", new BoolDataSegment(true));
        settings.AddSegment("VALUE", new UIntDataSegment(0xFF, 5));
        settings.AddSegment("SIGNED", new IntDataSegment(-1, 4));
        settings.AddSegment("WIDE", new UIntDataSegment(0xABCDE, 20));
        return settings;
    }

    [Fact]
    public void Segments_pack_first_into_the_lowest_bits_cut_to_their_width_and_bytes_go_msb_first()
    {
        var shortRegister = new RegisterSettings(1);
        shortRegister.AddSegment("ADDR", new UIntDataSegment(1, 2));
        shortRegister.AddSegment("VALUE", new UIntDataSegment(0xF, 4));

        Assert.Equal([0xAB, 0xCD, 0xEF, 0xFE], Layout().ToRegister().GetBytes());
        // Only six bits here: ADDR 1 and VALUE 0xF pack to 0b111101 (0x3D). The expected byte 0xF4
        // holds them in its top six bits, with the two low bits zero.
        Assert.Equal([0xF4], shortRegister.ToRegister().GetBytes());
    }

    [Fact]
    public void A_clone_is_deep()
    {
        var original = Layout();
        var clone = original.Clone();

        clone.Segments["WIDE"].Value = 0u;

        Assert.Equal([0xAB, 0xCD, 0xEF, 0xFE], original.ToRegister().GetBytes());
        Assert.Equal([0x00, 0x00, 0x0F, 0xFE], clone.ToRegister().GetBytes());
    }

    [Fact]
    public void Saved_settings_load_back_with_their_id_segment_kinds_widths_and_values()
    {
        var json = JsonSerializer.Serialize(Layout());

        var back = JsonSerializer.Deserialize<RegisterSettings>(json)!;

        Assert.Equal(2u, back._id);
        Assert.Equal(["ADDR", "FLAG", "VALUE", "SIGNED", "WIDE"], back.Segments.Keys);
        Assert.Equal([typeof(UIntDataSegment), typeof(BoolDataSegment), typeof(UIntDataSegment), typeof(IntDataSegment), typeof(UIntDataSegment)],
            back.Segments.Values.Select(s => s.GetType()));
        Assert.Equal([0xAB, 0xCD, 0xEF, 0xFE], back.ToRegister().GetBytes());
    }
}
