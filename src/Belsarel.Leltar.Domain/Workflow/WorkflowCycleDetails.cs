/*
 * Immutable records carrying workflow read data: a cycle summary with location counts by status,
 * per-location cycle figures, and asset counting progress.
 */
namespace Belsarel.Leltar.Domain.Workflow;

public sealed record WorkflowCycleDetails(
    WorkflowCycleSummary Cycle,
    int NotStartedLocationCount,
    int InProgressLocationCount,
    int ClosedLocationCount);

public sealed record CycleLocationSummary(
    Guid CycleId,
    Guid LocationId,
    string Code,
    string DisplayName,
    CycleLocationStatus Status,
    int ExpectedAssetCount,
    int ObservedUniqueAssetCount,
    int ReopenCount,
    Guid? LatestEvaluationRunId);

/// <summary>
/// LocationId is nullable, so progress can be reported without naming a location.
/// </summary>
public sealed record WorkflowProgress(
    Guid CycleId,
    Guid? LocationId,
    int ExpectedAssetCount,
    int ObservedUniqueAssetCount,
    int RemainingAssetCount,
    int RawEventCount,
    int ObservationCount);
