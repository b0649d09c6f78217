/*
 * Holds one record's fields under case-insensitive keys, and a document as its header plus a list
 * of records.
 */
namespace LogBook.Core.Adif;

/// <summary>One ADIF record: fields uppercase, case-insensitive lookup.</summary>
public sealed class AdifRecord : Dictionary<string, string>
{
    public AdifRecord() : base(StringComparer.OrdinalIgnoreCase) { }

    /// <summary>
    /// Missing, empty or whitespace-only values give null; other values come back trimmed.
    /// </summary>
    public string? Get(string name) => TryGetValue(name, out string? v) && !string.IsNullOrWhiteSpace(v) ? v.Trim() : null;
}

public sealed class AdifDocument
{
    public AdifRecord Header { get; } = new();
    public List<AdifRecord> Records { get; } = new();
}
