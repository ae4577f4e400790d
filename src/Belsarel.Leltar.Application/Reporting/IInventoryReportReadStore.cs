/*
 * Declares the report types and the scope kinds a report can cover. It also declares the read
 * store that builds report data from a request, stamped with a caller-supplied generation time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.Leltar.Application.Reporting;

public enum InventoryReportType
{
    LocationChecklist,
    LocationResults,
    LocationDiscrepancies,
    MultiLocationInventory,
    DistrictInventory,
    DistrictDiscrepancies,
    CycleSummary,
    DiscrepancyByType,
    FilteredDiscrepancies
}

public enum ReportScopeKind
{
    Location,
    MultipleLocations,
    District,
    Cycle
}

public interface IInventoryReportReadStore
{
    Task<InventoryReportData> BuildAsync(
        InventoryReportRequest request,
        DateTimeOffset generatedAt,
        CancellationToken cancellationToken = default);
}
