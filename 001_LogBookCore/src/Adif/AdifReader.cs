namespace LogBook.Core.Adif;

/// <summary>Minimal ADIF reader: header &lt;FIELD:len&gt; up to &lt;EOH&gt;, records up to &lt;EOR&gt;. Tolerates more spec forms but consumes them by length.</summary>
public static class AdifReader
{
    public static AdifDocument ReadFile(string path) => Parse(File.ReadAllText(path, System.Text.Encoding.UTF8));

    public static AdifDocument Parse(string text)
    {
        var doc = new AdifDocument();
        int i = 0;
        int first = text.IndexOf('<');
        var rec = new AdifRecord();

        // A preamble is any non-whitespace text before the first '<'. Fields read before <EOH>
        // become header entries even without a preamble.
        bool inHeader = first > 0 && text[..first].Trim().Length > 0; // if there is a preamble, a header follows
        // With no '<' anywhere, the result is an empty document.
        if (first < 0) return doc;
        if (!inHeader) i = first; // no preamble: go straight to records

        while (i < text.Length)
        {
            int tagStart = text.IndexOf('<', i);
            if (tagStart < 0) break;
            // An unterminated tag ends parsing. Fields after the last <EOR> are never added,
            // because a record is only stored at <EOR>.
            int tagEnd = text.IndexOf('>', tagStart + 1);
            if (tagEnd < 0) break;
            string tag = text[(tagStart + 1)..tagEnd];
            i = tagEnd + 1;

            // "<QSO_DATE:8:D>" splits into name, length and type. The type part is ignored.
            var parts = tag.Split(':');
            string name = parts[0].Trim().ToUpperInvariant();
            if (name == "EOH")
            {
                foreach (var kv in rec) doc.Header[kv.Key] = kv.Value;
                rec = new AdifRecord();
                inHeader = false;
                continue;
            }
            if (name == "EOR")
            {
                // Consecutive <EOR> tags add no empty records.
                if (rec.Count > 0) doc.Records.Add(rec);
                rec = new AdifRecord();
                continue;
            }
            // Tags without a valid non-negative length are skipped with no value consumed.
            if (parts.Length >= 2 && int.TryParse(parts[1], out int len) && len >= 0)
            {
                string value = ReadValue(text, i, len, out int consumed);
                i += consumed;
                // An empty name still consumes its value. A repeated field keeps the last value.
                if (name.Length > 0) rec[name] = value;
            }
            // malformed tag: ignore and continue scanning after '>'
        }

        return doc;
    }

    /// <summary>
    /// ADIF lengths may be in bytes but substrings are in chars: non-ASCII (with UTF-8 uploads) would shift everything.
    /// Byte length is converted into chars: if there's an unambiguous boundary (after value, whitespace or '<'), cut on that; otherwise on the char count.
    /// </summary>
    private static string ReadValue(string text, int start, int length, out int consumed)
    {
        bool CleanAfter(int n) => start + n >= text.Length || text[start + n] == '<' || char.IsWhiteSpace(text[start + n]);

        // Clamped so a length running past the end of the text takes only what is left.
        int charCount = Math.Min(length, text.Length - start);
        string byChars = text.Substring(start, charCount);
        // When every char is one UTF-8 byte, the byte and char counts agree.
        if (System.Text.Encoding.UTF8.GetByteCount(byChars) == byChars.Length) { consumed = charCount; return byChars; }

        int bytes = 0, take = 0;
        // For "<NAME:7>Müller<CALL:...", the seven chars "Müller<" run into the next tag. Summing
        // bytes stops after 6 chars at 7 bytes, which ends right before '<'.
        while (start + take < text.Length && bytes < length)
        {
            // A surrogate pair (an emoji) is one character of four bytes, counted together.
            int n = char.IsSurrogatePair(text, start + take) ? 2 : 1;
            bytes += System.Text.Encoding.UTF8.GetByteCount(text.AsSpan(start + take, n));
            take += n;
        }

        // If a multi-byte char straddles the length, bytes overshoots and the char count is used.
        if (!CleanAfter(charCount) && CleanAfter(take) && bytes == length)
        { consumed = take; return text.Substring(start, take); }

        consumed = charCount;
        return byChars;
    }
}
