/*
 * Holds one staging attempt as plain data: it links to an institution, profile and source file by
 * Guid, and carries a settable status, row counts, optional analysis, commit and rejection
 * timestamps, and a rejection reason.
 */
namespace Belsarel.Leltar.Domain.Imports;

/// <summary>
/// A single operator-initiated staging attempt against one immutable source
/// file.
/// </summary>
public sealed class ImportBatch
{
    public required Guid Id { get; init; }

    public required Guid InstitutionId { get; init; }

    public required Guid ImportProfileId { get; init; }

    public required Guid ImportSourceFileId { get; init; }

    public required ImportBatchStatus Status { get; set; }

    /// <summary>
    /// This count is init-only, so it stays fixed after creation, while the staged and committed
    /// counts can still be updated.
    /// </summary>
    public required int SourceRowCount { get; init; }

    public required int StagedRowCount { get; set; }

    public required int CommittedRowCount { get; set; }

    public required DateTimeOffset CreatedAt { get; init; }

    public DateTimeOffset? AnalyzedAt { get; set; }

    public DateTimeOffset? CommittedAt { get; set; }

    public DateTimeOffset? RejectedAt { get; set; }

    public string? RejectionReason { get; set; }
}
