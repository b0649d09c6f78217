namespace LogBook.Core.Domain;

// One programme reference a QSO was made under (a park, summit, island
// and so on), one per row.
public class QsoReference
{
    /// <summary>
    /// Version 7 GUIDs are time-ordered, so new rows sort roughly by creation.
    /// </summary>
    public Guid Id { get; set; } = Guid.CreateVersion7();
    public Guid QsoId { get; set; }
    public string Program { get; set; } = string.Empty;
    public string Reference { get; set; } = string.Empty;
    public bool IsMine { get; set; }
}
