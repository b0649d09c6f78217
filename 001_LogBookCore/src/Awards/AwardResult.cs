using LogBook.Core.Stats;
using System.Collections.Generic;

namespace LogBook.Core.Awards;

/// <summary>One row of a computed award grid.</summary>
public sealed record AwardRow(
    string Key,
    string Label,
    WorkedState State,
    IReadOnlyList<WorkedState> Bands,
    int Qsos);

/// <summary>
/// The result of evaluating an award against a station's log.
/// <paramref name="Total"/> is <c>null</c> when the award has no fixed denominator.
/// </summary>
public sealed record AwardResult(
    AwardDefinition Award,
    IReadOnlyList<AwardRow> Rows,
    int Worked,
    int Confirmed,
    int? Total,
    IReadOnlyList<(int Worked, int Confirmed)> ByBand);
