
/*
 * Defines the per-item statuses and the section kinds available for inventory report content.
 */
namespace Belsarel.Leltar.Application.Reporting;

public enum ReportItemStatus
{
    Expected,
    NotChecked,
    Present,
    Missing,
    LocationMismatch,
    QuantityMismatch,
    MobileResolutionMismatch,
    NotVerifiable
}

public enum ReportSectionKind
{
    ExpectedItems,
    AdditionalDiscrepancies,
    Discrepancies
}
