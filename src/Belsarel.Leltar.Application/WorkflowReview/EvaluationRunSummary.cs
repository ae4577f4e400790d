/*
 * Immutable records for workflow review results: one holds a single evaluation run's per-outcome
 * counts and SHA-256 strings, the other holds one discrepancy with its location and optional asset
 * details.
 */
using Belsarel.Leltar.Domain.Workflow;

namespace Belsarel.Leltar.Application.WorkflowReview;

public sealed record EvaluationRunSummary(
    Guid Id,
    Guid CycleId,
    Guid LocationId,
    DateTimeOffset CreatedAt,
    int ExpectedAssetCount,
    int FoundExpectedCount,
    int FoundDifferentCount,
    int MissingCount,
    int UnknownCount,
    int AmbiguousCount,
    int QuantityMismatchCount,
    string InputSha256,
    string ResultSha256);

/// <summary>
/// The asset fields and RawIdentifier are nullable, so an item can be built without any of them
/// set.
/// </summary>
public sealed record DiscrepancyListItem(
    Guid Id,
    Guid EvaluationRunId,
    Guid CycleId,
    Guid LocationId,
    string LocationCode,
    string LocationName,
    CycleLocationStatus LocationStatus,
    WorkflowDiscrepancyType Type,
    Guid? AssetId,
    string? AssetIdentifier,
    string? AssetName,
    string? RawIdentifier,
    DateTimeOffset CreatedAt);
