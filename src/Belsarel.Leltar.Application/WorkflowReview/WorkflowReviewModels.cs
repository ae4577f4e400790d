/*
 * Immutable records carrying inventory review counts, one per location within a cycle and one for
 * a whole cycle; they hold no logic.
 */
using Belsarel.Leltar.Domain.Workflow;

namespace Belsarel.Leltar.Application.WorkflowReview;

public sealed record LocationOverviewItem(
    Guid CycleId,
    Guid LocationId,
    string Code,
    string DisplayName,
    CycleLocationStatus Status,
    int ExpectedAssetCount,
    int ObservedUniqueAssetCount,
    int LatestDiscrepancyCount,
    int ReopenCount,
    DateTimeOffset? StartedAt,
    DateTimeOffset? ClosedAt,
    Guid? LatestEvaluationRunId,
    DateTimeOffset? LatestEvaluationAt
)
{
    /// <summary>
    /// Init-only and outside the positional constructor, so it is set only through an object
    /// initializer and stays 0 when omitted.
    /// </summary>
    public int FoundElsewhereCount { get; init; }
    public int CheckedUniqueAssetCount { get; init; }
}
/// <summary>
/// Nothing here forces the per-kind counts to add up to TotalDiscrepancyCount.
/// </summary>
public sealed record DiscrepancyOverview(
    Guid CycleId,
    int LocationCount,
    int ObservedUniqueAssetCount,
    int TotalDiscrepancyCount,
    int LocationMismatchCount,
    int MissingAtLocationCount,
    int UnknownIdentifierCount,
    int AmbiguousIdentifierCount,
    int QuantityMismatchCount,
    int MobileResolutionMismatchCount
);
