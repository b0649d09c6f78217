/*
 * Writes records as ADIF text: a free-text first line, header fields, <EOH>, then each record's
 * non-empty fields followed by <EOR>.
 */
namespace LogBook.Core.Adif;

/// <summary>ADIF serializer without the XSD dependency.</summary>
public static class AdifWriter
{
    public const string AdifVersion = "3.1.4";

    public static void WriteFile(string path, IEnumerable<AdifRecord> records, string programVersion)
    {
        // Overwrites any existing file and writes UTF-8 without a byte-order mark.
        using var w = new StreamWriter(path, false, new System.Text.UTF8Encoding(false));
        Write(w, records, programVersion, DateTime.UtcNow);
    }

    /// <summary>Testable variant with explicit UTC clock.</summary>
    public static void Write(TextWriter w, IEnumerable<AdifRecord> records, string programVersion, DateTime nowUtc)
    {
        // Text before the first '<' makes AdifReader.Parse read the fields up to <EOH> as header.
        w.WriteLine("Esportato da LogBook " + programVersion);
        Field(w, "ADIF_VER", AdifVersion);
        Field(w, "PROGRAMID", "LogStation");
        Field(w, "PROGRAMVERSION", programVersion);
        Field(w, "CREATED_TIMESTAMP", nowUtc.ToString("yyyyMMdd HHmmss", System.Globalization.CultureInfo.InvariantCulture));
        w.WriteLine("<EOH>");
        w.WriteLine();

        foreach (var rec in records)
        {
            // Fields with null or empty values are not written.
            foreach (var kv in rec.Where(kv => !string.IsNullOrEmpty(kv.Value)))
                Field(w, kv.Key.ToUpperInvariant(), kv.Value);
            w.WriteLine("<EOR>");
            w.WriteLine();
        }
    }

    /// <summary>
    /// The length is the UTF-16 char count, and the trailing space gives AdifReader.ReadValue a
    /// clean boundary after a char-counted value.
    /// </summary>
    private static void Field(TextWriter w, string name, string value) =>
        w.Write($"<{name}:{value.Length}>{value} ");
}
