/*
 * Bundles an inventory report's context with read-only lists of its locations and sections.
 */
namespace Belsarel.Leltar.Application.Reporting;

public sealed record InventoryReportData(
    InventoryReportContext Context,
    IReadOnlyList<InventoryReportLocation> Locations,
    IReadOnlyList<InventoryReportSection> Sections);
