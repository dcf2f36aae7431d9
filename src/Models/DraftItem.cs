/*
 * Holds drafts and templates in one shape, told apart only by IsTemplate, with created and
 * modified times.
 */
using System;

namespace Talromex.Models;

/// <summary>A draft or reusable template (tbl_drafts).</summary>
public sealed class DraftItem
{
    public int DraftId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public bool IsTemplate { get; set; }
    public string LinkedCase { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public DateTime ModifiedDate { get; set; }
}
