/*
 * Holds one flattened discrepancy row for a report, pairing its evaluation run and location status
 * with optional asset details.
 */
using Belsarel.Leltar.Domain.Workflow;

namespace Belsarel.Leltar.Application.Reporting;

/// <summary>
/// Quantities are carried as text rather than numbers, and the asset fields may be null.
/// </summary>
public sealed record InventoryReportDiscrepancy(
    Guid DiscrepancyId,
    Guid EvaluationRunId,
    Guid LocationId,
    string LocationCode,
    string LocationName,
    CycleLocationStatus LocationStatus,
    WorkflowDiscrepancyType Type,
    Guid? AssetId,
    string? AssetIdentifier,
    string? AssetName,
    string? RawIdentifier,
    string? ExpectedQuantity,
    string? ObservedQuantity,
    string? UnitOfMeasure,
    DateTimeOffset CreatedAt);
