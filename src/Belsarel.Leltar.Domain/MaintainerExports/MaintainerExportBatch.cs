/*
 * Immutable record of one export run that ties source and output SHA-256 hashes to an export
 * profile id and version; CompletedAt and FailureCode may be null.
 */
namespace Belsarel.Leltar.Domain.MaintainerExports;

public sealed record MaintainerExportBatch(
    Guid Id,
    Guid CycleId,
    Guid ImportSourceFileId,
    string ExportProfileId,
    int ExportProfileVersion,
    string SourceSha256,
    string OutputSha256,
    string OutputFileName,
    DateTimeOffset CreatedAt,
    DateTimeOffset? CompletedAt,
    int ModifiedRowCount,
    MaintainerExportBatchStatus Status,
    string? FailureCode);
