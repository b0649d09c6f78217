using System.Text.RegularExpressions;


namespace LogBook.Rotator
{

  //────────────────────────────────────────────────────────────────────
  /// <summary>
  /// Regular expressions for rotator commands and replies.
  /// </summary>
  public sealed partial class RotCtlClient
  {

    #region RX

    //   matches: <AZIMUTH>180.0</AZIMUTH>
    //   groups:  1=value
    [GeneratedRegex(@"<AZIMUTH>\s*(-?\d+(?:[.,]\d+)?)\s*</AZIMUTH>", RegexOptions.IgnoreCase)]
    private static partial Regex RX_Az();

    /// <summary>
    /// Same number rule as RX_Az: optional minus, digits, optional comma or point fraction. "+5"
    /// and "5." do not match.
    /// </summary>
    [GeneratedRegex(@"<ELEVATION>\s*(-?\d+(?:[.,]\d+)?)\s*</ELEVATION>", RegexOptions.IgnoreCase)]
    private static partial Regex RX_El();

    /// <summary>
    /// Unanchored, so "EL?" counts anywhere in the input, such as inside "AZ? EL?".
    /// </summary>
    [GeneratedRegex(@"EL\?",                                             RegexOptions.IgnoreCase)]
    private static partial Regex RX_ElQuery();

    /// <summary>
    /// Anchored to the start of the whole input, so only a leading "EL:" matches. Trailing text is
    /// ignored: "EL: 45,5 deg" captures "45,5".
    /// </summary>
    [GeneratedRegex(@"^\s*EL\s*:\s*(-?\d+(?:[.,]\d+)?)",                 RegexOptions.IgnoreCase)]
    private static partial Regex RX_ElReply();

    // Only matches the STOP command with value 1.
    [GeneratedRegex(@"<STOP>\s*1\s*</STOP>", RegexOptions.IgnoreCase)]
    private static partial Regex RX_STOP();

    // "az?" literal query
    [GeneratedRegex(@"AZ\?",                                             RegexOptions.IgnoreCase)]
    private static partial Regex RX_AzQuery();

    // "AZ: 90" / "AZ: 90.5" at the start of the input
    [GeneratedRegex(@"^\s*AZ\s*:\s*(-?\d+(?:[.,]\d+)?)",                 RegexOptions.IgnoreCase)]
    private static partial Regex RX_AzReply();

    #endregion RX
  }

}
