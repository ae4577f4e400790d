/*
 * Groups one location's overview with its discrepancies and evaluation run history.
 */
namespace Belsarel.Leltar.Application.WorkflowReview;

public sealed record LocationDetails(
    LocationOverviewItem Location,
    IReadOnlyList<DiscrepancyListItem> Discrepancies,
    IReadOnlyList<EvaluationRunSummary> EvaluationHistory);
