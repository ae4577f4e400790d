/*
 * Declares the store contract for reviewing and approving a cycle's finalization: a read returns
 * the rows plus an unassigned-items summary with its evidence hash. Approval and review calls take
 * the hash a caller expects alongside the values they approve.
 */
namespace Belsarel.Leltar.Application.MaintainerExports;

/// <summary>
/// UnassignedEvidenceHash is the value a caller can pass back as expectedHash to
/// ReviewUnassignedAsync.
/// </summary>
public sealed record FinalizationReview(IReadOnlyList<FinalizationRow> Rows, int UnassignedCount, string UnassignedEvidenceHash, bool UnassignedReviewed, string UnassignedSummary);
public interface IFinalizationStore
{
	Task<FinalizationReview> ReadAsync(Guid cycleId, CancellationToken cancellationToken = default);
	Task ApproveAsync(Guid cycleId, Guid assetId, string expectedEvidenceHash, string quantity, string? note, CancellationToken cancellationToken = default);
	Task ApproveClearAsync(Guid cycleId, IReadOnlyDictionary<Guid, string> expectedHashes, CancellationToken cancellationToken = default);
	Task ReviewUnassignedAsync(Guid cycleId, string expectedHash, string? reason, CancellationToken cancellationToken = default);
	Task<string> RequireApprovedAsync(Guid cycleId, CancellationToken cancellationToken = default);
	/// <summary>
	/// This default body completes at once, so an implementation that does not override it runs no
	/// export access check.
	/// </summary>
	public Task RequireExportAccessAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
}
