/*
 * Loads a Club Log cty.xml catalogue, given as plain or gzip-compressed XML, into a table of
 * entities keyed by ADIF number and into per-callsign lists of exceptions, invalid-operation
 * windows and CQ zone overrides. Load reads the whole input into memory, checks it for the gzip
 * signature and passes the XML on to Parse. Parse walks the elements two levels below the root and
 * dispatches on each element's name. Callsign keys are trimmed and upper-cased when stored.
 * Queries try the call through Candidates, then return the first stored record whose start/end
 * window covers the given time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace LogBook.Core.Dxcc;

public sealed class ClubLogCty
{
    public static ClubLogCty Load(Stream stream)
    {
        // The stream is copied to memory so its first bytes can be inspected and rewound even when
        // the source cannot seek.
        using var buffered = new MemoryStream();
        stream.CopyTo(buffered);
        // GetBuffer can return an array longer than the data, so the signature test also checks
        // Length.
        var bytes = buffered.GetBuffer();
        // 0x1F 0x8B is the gzip magic number; anything else is read as uncompressed XML.
        var isGzip = buffered.Length >= 2 && bytes[0] == 0x1F && bytes[1] == 0x8B;
        buffered.Position = 0;
        // leaveOpen keeps disposal of the memory buffer with its own using declaration.
        using var data = isGzip ? new GZipStream(buffered, CompressionMode.Decompress, leaveOpen: true) : (Stream)buffered;
        return Parse(data);
    }

    public static ClubLogCty LoadFile(string path)
    {
        using var stream = File.OpenRead(path);
        return Load(stream);
    }
    
    public Dictionary<int, ClubLogEntity> Entities { get; } = new();

    private readonly Dictionary<string, List<ClubLogException>> _exceptions = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, List<Span>> _invalid = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, List<Span>> _zones = new(StringComparer.OrdinalIgnoreCase);

    public DateTime? FileDate { get; private set; }
    public int ExceptionCount { get; private set; }
    public int InvalidCount { get; private set; }

    private static ClubLogCty Parse(Stream xml)
    {
        var cty = new ClubLogCty();
        var doc = new XmlDocument { XmlResolver = null };
        // DTDs are prohibited and no resolver is set, so a document containing a DTD throws
        // instead of being expanded.
        using (var reader = XmlReader.Create(xml, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            doc.Load(reader);
        var root = doc.DocumentElement
                   ?? throw new InvalidDataException("empty file");
        if (root.LocalName != "clublog")
            throw new InvalidDataException("not a Club Log cty.xml file");

        cty.FileDate = Date(root.GetAttribute("date"));

        // Section element names are not checked, so an entry is recognised by its own element name
        // in whichever section it appears.
        foreach (var section in root.ChildNodes.OfType<XmlElement>())
        {
            foreach (var e in section.ChildNodes.OfType<XmlElement>())
            {
                switch (e.LocalName)
                {
                    case "entity":
                        // An entity without a parseable adif number is skipped, and a later entity
                        // with the same number replaces an earlier one.
                        if (Int(e, "adif") is not { } aid)
                            break;
                        cty.Entities[aid] = new ClubLogEntity(
                            aid,
                            Text(e, "name") ?? "",
                            Text(e, "prefix") ?? "",
                            string.Equals(Text(e, "deleted"), "true", StringComparison.OrdinalIgnoreCase),
                            Int(e, "cqz"),
                            Text(e, "cont"),
                            Num(e, "lat"),
                            Num(e, "long"));
                        break;

                    case "exception":
                    {
                        var call = Text(e, "call");
                        // An exception needs both a call and an adif number, or it is dropped
                        // without counting.
                        if (call is null || Int(e, "adif") is not { } adif)
                            break;
                        Add(cty._exceptions, call, new ClubLogException(
                            call.ToUpperInvariant(),
                            adif,
                            Text(e, "entity") ?? "",
                            Int(e, "cqz"),
                            Text(e, "cont"),
                            Num(e, "lat"),
                            Num(e, "long"),
                            Date(Text(e, "start")),
                            Date(Text(e, "end"))));
                        // This counts records rather than distinct calls, and zone exceptions are
                        // never counted.
                        cty.ExceptionCount++;
                        break;
                    }

                    case "invalid":
                    {
                        var call = Text(e, "call");
                        if (call is null)
                            break;
                        Add(cty._invalid, call, new Span(Date(Text(e, "start")), Date(Text(e, "end"))));
                        cty.InvalidCount++;
                        break;
                    }

                    case "zone_exception":
                    {
                        var call = Text(e, "call");
                        if (call is null || Int(e, "zone") is not { } zone)
                            break;
                        Add(cty._zones, call, new Span(Date(Text(e, "start")), Date(Text(e, "end")), zone));
                        break;
                    }
                }
            }
        }

        // A file with only invalid or zone records still fails here.
        if (cty.Entities.Count == 0 && cty.ExceptionCount == 0)
            throw new InvalidDataException("no data in the file");
        return cty;
    }

    /// <summary>
    /// Candidates are tried in order, full call first; within one call's list the first record in
    /// file order whose Covers accepts the time wins.
    /// </summary>
    public ClubLogException? FindException(string callsign, DateTime when) =>
        Candidates(callsign)
            .Select(c => _exceptions.GetValueOrDefault(c)?.FirstOrDefault(x => x.Covers(when)))
            .FirstOrDefault(x => x is not null);

    public bool IsInvalidOperation(string callsign, DateTime when) =>
        Candidates(callsign).Any(c => _invalid.TryGetValue(c, out var list)
                                          && list.Any(s => s.Covers(when)));

    /// <summary>
    /// Returns the Zone of the first covering span, or null when no candidate has one.
    /// </summary>
    public int? ZoneException(string callsign, DateTime when) =>
        Candidates(callsign)
            .Select(c => _zones.GetValueOrDefault(c)?.FirstOrDefault(s => s.Covers(when)))
            .FirstOrDefault(s => s is not null)?.Zone;

    /// <summary>
    /// For "dl1abc/qrp" this yields "DL1ABC/QRP" and then "DL1ABC"; "DL1ABC/MM" or "/P" yields only
    /// the full string, because the suffix must be listed and the slash cannot be the first
    /// character.
    /// </summary>
    private static IEnumerable<string> Candidates(string callsign)
    {
        var call = callsign.Trim().ToUpperInvariant();
        yield return call;
        var slash = call.LastIndexOf('/');
        if (!(slash > 0 && call[(slash + 1)..] is "P" or "M" or "QRP" or "A" or "LH"))
            yield break;
        yield return call[..slash];
    }

    private static void Add<T>(Dictionary<string, List<T>> d, string key, T value)
    {
        // Keys are normalised the same way Candidates normalises queries, so stored and queried
        // forms agree.
        key = key.Trim().ToUpperInvariant();
        if (!d.TryGetValue(key, out var list))
            d[key] = list = [];
        list.Add(value);
    }

    /// <summary>
    /// Reads the first direct child element with the given name; a missing or blank element gives
    /// null, so callers treat both alike.
    /// </summary>
    private static string? Text(XmlElement e, string name) =>
        e.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.LocalName == name)?.InnerText.Trim() is { Length: > 0 } v
            ? v : null;

    private static int? Int(XmlElement e, string name) =>
        int.TryParse(Text(e, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;

    private static double? Num(XmlElement e, string name) =>
        double.TryParse(Text(e, name), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;

    /// <summary>
    /// A string without an offset is taken as UTC; null or unparseable input gives null, which Span
    /// treats as an open bound.
    /// </summary>
    private static DateTime? Date(string? s) =>
        DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var v)
            ? v.UtcDateTime : null;

    private sealed record Span(DateTime? Start, DateTime? End, int Zone = 0)
    {
        /// <summary>
        /// Both bounds are inclusive and a null bound is unlimited; Zone stays 0 for
        /// invalid-operation spans.
        /// </summary>
        public bool Covers(DateTime when) =>
            (Start is null || when >= Start.Value) && (End is null || when <= End.Value);
    }
}
