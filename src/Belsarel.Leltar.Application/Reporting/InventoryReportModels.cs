/*
 * Immutable report rows: one record summarizes a location's status and asset counts, the other
 * describes a single asset with its source data, observed values and discrepancy types.
 */
using Belsarel.Leltar.Domain.Workflow;

namespace Belsarel.Leltar.Application.Reporting;

public sealed record InventoryReportLocation(
    Guid LocationId,
    string Code,
    string DisplayName,
    CycleLocationStatus Status,
    int ExpectedAssetCount,
    int ObservedUniqueAssetCount,
    int CurrentDiscrepancyCount);

/// <summary>
/// Generated equality compares DiscrepancyTypes by reference, so items holding equal but separate
/// lists compare unequal.
/// </summary>
public sealed record InventoryReportItem(
    Guid AssetId,
    int SourceRowNumber,
    string? SourceAssetNumber,
    string? SourceSubNumber,
    string? InventoryNumber,
    string DisplayName,
    string? SerialNumber,
    string? ExpectedQuantity,
    string? ObservedQuantity,
    string? UnitOfMeasure,
    ReportItemStatus Status,
    string? ActualLocationCode,
    string? MaintainerNote,
    IReadOnlyList<WorkflowDiscrepancyType> DiscrepancyTypes);
