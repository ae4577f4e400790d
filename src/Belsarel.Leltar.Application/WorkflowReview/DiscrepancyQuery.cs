/*
 * Immutable request for one cycle's discrepancies: only CycleId is required, and the defaults are
 * descending CreatedAt sort, history excluded, offset 0 and 100 items.
 */
using Belsarel.Leltar.Domain.Workflow;

namespace Belsarel.Leltar.Application.WorkflowReview;

public sealed record DiscrepancyQuery(
    Guid CycleId,
    WorkflowDiscrepancyType? Type = null,
    Guid? LocationId = null,
    CycleLocationStatus? LocationStatus = null,
    string? SearchText = null,
    DiscrepancySort SortBy = DiscrepancySort.CreatedAt,
    bool SortDescending = true,
    bool IncludeHistory = false,
    int Offset = 0,
    int Take = 100);
