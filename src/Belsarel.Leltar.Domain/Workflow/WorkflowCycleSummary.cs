/*
 * Positional record summarizing a cycle with its counts, status and snapshot hash; ActivatedAt may
 * be null.
 */
namespace Belsarel.Leltar.Domain.Workflow;

public sealed record WorkflowCycleSummary(
  Guid Id,
  Guid InstitutionId,
  Guid ImportBatchId,
  string Code,
  string DisplayName,
  string Status,
  int SnapshotAssetCount,
  int LocationCount,
  DateTimeOffset CreatedAt,
  DateTimeOffset? ActivatedAt,
  string SnapshotSha256);
