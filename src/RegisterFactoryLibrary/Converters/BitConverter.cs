/*
 * Expands values into bool arrays, least significant bit first, which the data segments then cut
 * to their own bit length.
 */
namespace RegisterFactoryLibrary.Converters;

public static class BitConverter
{
    public static bool[] GetBits(int number)
    {
        var bits = new bool[32];
        for (int i = 0; i < 32; i++)
        {
            // Index i holds bit i, so 5 yields true, false, true, then 29 false entries.
            bits[i] = (number & (1 << i)) != 0;
        }
        return bits;
    }
    public static bool[] GetBits(uint number)
    {
        var bits = new bool[32];
        for (int i = 0; i < 32; i++)
        {
            bits[i] = (number & (1 << i)) != 0;
        }
        return bits;
    }

    public static bool[] GetBits(bool value)
    {
        return [value];
    }

    public static bool[] GetBits<T>(T value)
    where T : Enum
    {
        int enumValue = Convert.ToInt32(value);
        return GetBits(enumValue);
    }
}
