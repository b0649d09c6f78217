/*
 * Holds fixed text the core tests share: a three-entity cty.dat, a Club Log XML document, and a
 * two-record ADIF log. Cty builds a country database from the cty.dat text and can attach the Club
 * Log data to it. The assertions in the core tests depend on the exact values here, so changing
 * any field changes their expected results.
 */
using LogBook.Core.Dxcc;

namespace LogBook.Tests;

/// <summary>Small cty.dat, Club Log cty.xml and ADIF texts the LogBook.Core tests share.</summary>
internal static class CoreData
{
    /// <summary>
    /// Each entity has a header line (name, CQ zone, ITU zone, continent, latitude, longitude, UTC
    /// offset, primary prefix) followed by an indented prefix list ending in ';'. An '=' entry is a
    /// whole call, and its "(2)" and "[4]" override the CQ and ITU zones for that call only. The
    /// lookup returns the Canadian longitude as -78.75, so the sign is turned around when the text
    /// is read.
    /// </summary>
    public const string CtyDat =
        "Canada:                   05:  09:  NA:   44.35:    78.75:     5.0:  VE:\n" +
        "    CF,VA,VE,=VE2EM(2)[4];\n" +
        "United States:            05:  08:  NA:   37.53:    91.67:     5.0:  K:\n" +
        "    AA,K,N,W;\n" +
        "Italy:                    15:  28:  EU:   42.82:   -12.58:    -1.0:  I:\n" +
        "    I,IK,IZ;\n";

    /// <summary>
    /// Besides three live entities, this holds a deleted entity, which the DXCC total leaves out.
    /// It also holds a dated exception mapping one call to Canada, a dated invalid operation, and
    /// an undated CQ zone exception. The root element must be "clublog"; a document with any other
    /// root makes Load throw InvalidDataException.
    /// </summary>
    public const string ClubLogXml = """
        <clublog date="2024-01-01T00:00:00+00:00">
          <entities>
            <entity><adif>1</adif><name>CANADA</name><prefix>VE</prefix><deleted>false</deleted><cqz>5</cqz><cont>NA</cont><lat>44.35</lat><long>-78.75</long></entity>
            <entity><adif>291</adif><name>UNITED STATES OF AMERICA</name><prefix>K</prefix><deleted>false</deleted><cqz>5</cqz><cont>NA</cont></entity>
            <entity><adif>248</adif><name>ITALY</name><prefix>I</prefix><deleted>false</deleted><cqz>15</cqz><cont>EU</cont></entity>
            <entity><adif>999</adif><name>GONE</name><prefix>XX</prefix><deleted>true</deleted></entity>
          </entities>
          <exceptions>
            <exception><call>KC4AAA</call><entity>Canada</entity><adif>1</adif><start>2020-01-01T00:00:00+00:00</start><end>2020-12-31T23:59:59+00:00</end></exception>
          </exceptions>
          <invalid_operations>
            <invalid><call>W1BAD</call><start>2021-01-01T00:00:00+00:00</start><end>2021-01-31T23:59:59+00:00</end></invalid>
          </invalid_operations>
          <zone_exceptions>
            <zone_exception><call>K1ZZ</call><zone>4</zone></zone_exception>
          </zone_exceptions>
        </clublog>
        """;

    /// <summary>
    /// Every "&lt;TAG:n&gt;" count must match the byte length of its value. The first record has
    /// FREQ in MHz, a LoTW received flag, a lower-case IOTA reference and an application field that
    /// the mapper keeps. The second has six-digit times, USB as its mode, and sent and received
    /// exchange strings that the Cabrillo writer uses.
    /// </summary>
    public const string Adif =
        "Test log\n<ADIF_VER:5>3.1.4 <EOH>\n" +
        "<CALL:5>VE3AB <QSO_DATE:8>20240105 <TIME_ON:4>1200 <BAND:3>20m <MODE:2>CW <FREQ:6>14.025 " +
        "<DXCC:1>1 <CQZ:1>5 <CONT:2>NA <LOTW_QSL_RCVD:1>Y <IOTA:6>na-001 <APP_X:3>abc <EOR>\n" +
        "<CALL:4>K1AB <QSO_DATE:8>20240105 <TIME_ON:6>123000 <TIME_OFF:6>124500 <BAND:3>40m <MODE:3>USB " +
        "<DXCC:3>291 <STATE:2>CT <CQZ:1>5 <CONT:2>NA <STX_STRING:2>CT <SRX_STRING:2>59 <EOR>\n";

    /// <summary>
    /// With csv set to false, the text is parsed as cty.dat. The Club Log XML is loaded from its
    /// UTF-8 bytes and attached after parsing; without it, ClubLog is left unset.
    /// </summary>
    public static CtyDatabase Cty(bool withClubLog)
    {
        var db = CtyDatabase.Parse(CtyDat, csv: false);
        if (withClubLog)
            db.ClubLog = ClubLogCty.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(ClubLogXml)));
        return db;
    }
}
