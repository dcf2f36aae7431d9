using System.Globalization;
using System.Text;

namespace Talromex.Utilities;

/// <summary>
/// Turns a database value into text. Columns may come back as strings, numbers, dates or BLOBs.
/// </summary>
public static class BlobText
{
    /// <summary>
    /// Never null: NULL gives "", bytes are read as UTF-8, numbers use the invariant culture and
    /// dates the "yyyy-MM-dd HH:mm:ss" form that the search service parses.
    /// </summary>
    public static string ToText(object? value) => value switch
    {
        null or DBNull => string.Empty,
        byte[] bytes => Encoding.UTF8.GetString(bytes),
        DateTime date => date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty,
    };
}
