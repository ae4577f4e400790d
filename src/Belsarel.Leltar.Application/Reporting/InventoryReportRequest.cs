/*
 * Immutable record describing which report to build for one cycle, with its type, scope and chosen
 * locations.
 */
using Belsarel.Leltar.Domain.Workflow;

namespace Belsarel.Leltar.Application.Reporting;

/// <summary>
/// The optional filters default to null, each location starts on a new page, and maintainer notes
/// are left out unless the caller sets them.
/// </summary>
public sealed record InventoryReportRequest(
    Guid CycleId,
    InventoryReportType Type,
    ReportScopeKind ScopeKind,
    IReadOnlyList<Guid> LocationIds,
    WorkflowDiscrepancyType? DiscrepancyType = null,
    CycleLocationStatus? LocationStatus = null,
    string? SearchText = null,
    bool StartEachLocationOnNewPage = true,
    bool IncludeMaintainerNotes = false);
