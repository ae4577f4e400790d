/*
 * Positional record summarizing an import batch analysis: status, row counts, finding counts by
 * severity and source SHA-256.
 */
using Belsarel.Leltar.Domain.Imports;

namespace Belsarel.Leltar.Application.Imports;

public sealed record AnalyzeImportResult(
    Guid BatchId,
    ImportBatchStatus Status,
    bool ExistingImportDetected,
    int SourceRowCount,
    int StagedRowCount,
    int InfoCount,
    int WarningCount,
    int ErrorCount,
    int BlockingCount,
    string SourceSha256);
