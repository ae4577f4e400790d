/*
 * Groups report items and discrepancies under one titled section whose location is optional.
 */
namespace Belsarel.Leltar.Application.Reporting;

public sealed record InventoryReportSection(
    ReportSectionKind Kind,
    Guid? LocationId,
    string Title,
    IReadOnlyList<InventoryReportItem> Items,
    IReadOnlyList<InventoryReportDiscrepancy> Discrepancies);
