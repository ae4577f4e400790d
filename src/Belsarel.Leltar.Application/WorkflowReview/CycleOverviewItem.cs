/*
 * Immutable record summarizing one cycle: its identifiers, code, name and status text, asset
 * count, location counts split by status, and creation, activation and last-activity times.
 */
namespace Belsarel.Leltar.Application.WorkflowReview;

public sealed record CycleOverviewItem(
    Guid Id,
    Guid InstitutionId,
    Guid ImportBatchId,
    string Code,
    string DisplayName,
    string Status,
    int SnapshotAssetCount,
    int LocationCount,
    int NotStartedLocationCount,
    int InProgressLocationCount,
    int ClosedLocationCount,
    DateTimeOffset CreatedAt,
    DateTimeOffset? ActivatedAt,
    DateTimeOffset? LastActivityAt);
