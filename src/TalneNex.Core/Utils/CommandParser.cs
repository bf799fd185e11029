namespace TalneNex.Core.Utils;

/// <summary>
/// Reads a string from the front, a piece at a time.
/// </summary>
public class SimpleStringReader(string text)
{
    private int _position;

    /// <summary>
    /// The text up to the separator, which is consumed; the rest when there is no separator.
    /// </summary>
    public string ReadUntil(string separator)
    {
        var index = text.IndexOf(separator, _position, StringComparison.Ordinal);
        if (index < 0) return ReadToEnd();
        var result = text[_position..index];
        _position = index + separator.Length;
        return result;
    }

    public string ReadToEnd()
    {
        var result = text[_position..];
        _position = text.Length;
        return result;
    }
}

public static class CommandParser
{
    /// <summary>
    /// "bus=1 le=2" gives {bus: 1, le: 2}; a word without '=' is skipped.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Parse(string text) => text
        .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(pair => pair.Split('=', 2))
        .Where(pair => pair.Length == 2)
        .GroupBy(pair => pair[0])
        .ToDictionary(g => g.Key, g => g.Last()[1]);
}
