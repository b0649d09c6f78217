namespace LogBook.Core.Awards;

/// <summary>Reference lists the award logic needs without a callsign database:
/// the 50 US states (WAS) and the Italian provinces (WAIP). DXCC
/// subdivision codes are the standard two-letter postal abbreviations, which
/// is what the ADIF <c>STATE</c>/<c>CNTY</c> fields actually contain in
/// practice.</summary>
public static class AwardData
{
    /// <summary>
    /// Each entry splits at its first space, so names keep inner spaces ("New Hampshire"). Keys
    /// ignore case. A repeated code, or an entry without a space, throws when the class is first
    /// used.
    /// </summary>
    private static Dictionary<string, string> Pairs(string list) =>
        list.Split('|').Select(p => p.Split(' ', 2)).ToDictionary(p => p[0], p => p[1], StringComparer.OrdinalIgnoreCase);

    // One flat list is easier to keep in sync than 150 two-line entries.
    public static readonly IReadOnlyDictionary<string, string> UsStates = Pairs(
        "AL Alabama|AK Alaska|AZ Arizona|AR Arkansas|CA California|CO Colorado|CT Connecticut|DE Delaware|" +
        "FL Florida|GA Georgia|HI Hawaii|ID Idaho|IL Illinois|IN Indiana|IA Iowa|KS Kansas|KY Kentucky|" +
        "LA Louisiana|ME Maine|MD Maryland|MA Massachusetts|MI Michigan|MN Minnesota|MS Mississippi|" +
        "MO Missouri|MT Montana|NE Nebraska|NV Nevada|NH New Hampshire|NJ New Jersey|NM New Mexico|" +
        "NY New York|NC North Carolina|ND North Dakota|OH Ohio|OK Oklahoma|OR Oregon|PA Pennsylvania|" +
        "RI Rhode Island|SC South Carolina|SD South Dakota|TN Tennessee|TX Texas|UT Utah|VT Vermont|" +
        "VA Virginia|WA Washington|WV West Virginia|WI Wisconsin|WY Wyoming");

    /// <summary>DXCC entities whose STATE subdivisions are the two-letter
    /// US postal codes.</summary>
    public static readonly IReadOnlySet<int> UsDxcc = new HashSet<int> { 291, 6, 110 }; // USA, Alaska, Hawaii

    /// <summary>
    /// Codes such as AL, CA and MI also appear in UsStates, so a code alone does not tell which
    /// country it belongs to. UsDxcc and ItalyDxcc pair each table with its entities.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> ItalianProvinces = Pairs(
        "AG Agrigento|AL Alessandria|AN Ancona|AO Aosta|AP Ascoli Piceno|AQ L'Aquila|AR Arezzo|AT Asti|" +
        "AV Avellino|BA Bari|BG Bergamo|BI Biella|BL Belluno|BN Benevento|BO Bologna|BR Brindisi|BS Brescia|" +
        "BT Barletta-Andria-Trani|BZ Bolzano|CA Cagliari|CB Campobasso|CE Caserta|CH Chieti|CL Caltanissetta|" +
        "CN Cuneo|CO Como|CR Cremona|CS Cosenza|CT Catania|CZ Catanzaro|EN Enna|FC Forlì-Cesena|FE Ferrara|" +
        "FG Foggia|FI Firenze|FM Fermo|FR Frosinone|GE Genova|GO Gorizia|GR Grosseto|IM Imperia|IS Isernia|" +
        "KR Crotone|LC Lecco|LE Lecce|LI Livorno|LO Lodi|LT Latina|LU Lucca|MB Monza e Brianza|MC Macerata|" +
        "ME Messina|MI Milano|MN Mantova|MO Modena|MS Massa-Carrara|MT Matera|NA Napoli|NO Novara|NU Nuoro|" +
        "OR Oristano|PA Palermo|PC Piacenza|PD Padova|PE Pescara|PG Perugia|PI Pisa|PN Pordenone|PO Prato|" +
        "PR Parma|PT Pistoia|PU Pesaro e Urbino|PV Pavia|PZ Potenza|RA Ravenna|RC Reggio Calabria|" +
        "RE Reggio Emilia|RG Ragusa|RI Rieti|RM Roma|RN Rimini|RO Rovigo|SA Salerno|SI Siena|SO Sondrio|" +
        "SP La Spezia|SR Siracusa|SS Sassari|SU Sud Sardegna|SV Savona|TA Taranto|TE Teramo|TN Trento|" +
        "TO Torino|TP Trapani|TR Terni|TS Trieste|TV Treviso|UD Udine|VA Varese|VB Verbano-Cusio-Ossola|" +
        "VC Vercelli|VE Venezia|VI Vicenza|VR Verona|VT Viterbo|VV Vibo Valentia");

    public static readonly IReadOnlySet<int> ItalyDxcc = new HashSet<int> { 248, 225 }; // Italy, Sardinia

    /// <summary>
    /// Six continents, keys matched ignoring case; Antarctica has no entry.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Continents = Pairs(
        "AF Africa|AS Asia|EU Europe|NA North America|OC Oceania|SA South America");
}
