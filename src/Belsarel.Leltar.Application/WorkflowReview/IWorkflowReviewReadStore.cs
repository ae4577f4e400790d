/*
 * Defines the read queries for workflow review: cycles, a cycle's discrepancy overview and
 * locations, location details and evaluation history, plus paged discrepancy search and
 * single-discrepancy details.
 */
namespace Belsarel.Leltar.Application.WorkflowReview;

/// <summary>
/// The orderings offered for discrepancy lists: by creation time, type, location or identifier.
/// </summary>
public enum DiscrepancySort { CreatedAt, Type, Location, Identifier }

public interface IWorkflowReviewReadStore
{
    Task<IReadOnlyList<CycleOverviewItem>> ListCyclesAsync(CancellationToken cancellationToken = default);
    Task<DiscrepancyOverview> GetDiscrepancyOverviewAsync(Guid cycleId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LocationOverviewItem>> ListLocationsAsync(Guid cycleId, CancellationToken cancellationToken = default);
    Task<LocationDetails> GetLocationDetailsAsync(Guid cycleId, Guid locationId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes all criteria in one DiscrepancyQuery and returns a PagedResult rather than a full
    /// list.
    /// </summary>
    Task<PagedResult<DiscrepancyListItem>> SearchDiscrepanciesAsync(DiscrepancyQuery query, CancellationToken cancellationToken = default);
    Task<DiscrepancyDetails> GetDiscrepancyDetailsAsync(Guid discrepancyId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<EvaluationRunSummary>> ListEvaluationHistoryAsync(Guid cycleId, Guid locationId, CancellationToken cancellationToken = default);
}
