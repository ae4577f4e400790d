/*
 * Immutable record holding the cycle identity, institution name and generation time used for a
 * report.
 */
namespace Belsarel.Leltar.Application.Reporting;

public sealed record InventoryReportContext(
    Guid CycleId,
    string? CycleCode,
    string CycleName,
    string InstitutionName,
    DateTimeOffset GeneratedAt);
