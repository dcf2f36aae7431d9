namespace Talromex.Models;

/// <summary>
/// One row of a module overview: a title over a one-line description, with a glyph.
/// </summary>
public sealed class ModuleFeature
{
    /// <summary>
    /// The values are stored exactly as given and never change afterwards; null is not checked.
    /// </summary>
    public ModuleFeature(string glyph, string title, string detail)
    {
        Glyph = glyph;
        Title = title;
        Detail = detail;
    }

    public string Glyph { get; }

    public string Title { get; }

    public string Detail { get; }
}
