/*
 * One validation finding: severity, column, message, occurrence count and an optional source row
 * number.
 */
using Belsarel.Leltar.Domain.Imports;

namespace Belsarel.Leltar.Application.Imports;

public sealed record ImportValidationFindingDetail(
    ImportFindingSeverity Severity,
    string ColumnReference,
    string Message,
    int OccurrenceCount,
    uint? SourceRowNumber);
