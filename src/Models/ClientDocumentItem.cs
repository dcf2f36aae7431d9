using System;

namespace Talromex.Models;

/// <summary>
/// A file attached to a client (tbl_client_documents). ClientName is filled only by the
/// all-documents list.
/// </summary>
public sealed class ClientDocumentItem
{
    public int DocumentId { get; set; }
    public int ClientId { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string StoredPath { get; set; } = string.Empty;
    public string DocumentType { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string ClientName { get; set; } = string.Empty;
    public DateTime UploadedDate { get; set; }
}
