/*
 * Declares the ports an import workflow depends on: an asset ID generator, a clock, and a store
 * that initializes, finds earlier imports, persists analyses, commits batches and returns report
 * data.
 */
using Belsarel.Leltar.Domain.ImportProfiles;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.Leltar.Application.Imports;

public interface IAssetIdGenerator
{
    Guid NewId();
}

public interface IClock
{
    DateTimeOffset UtcNow { get; }
}

public interface IImportStore
{
    Task InitializeAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The lookup key is the institution, the profile ID and version, and the source's SHA-256
    /// text; the result is nullable, so callers must handle null.
    /// </summary>
    Task<AnalyzeImportResult?> FindExistingImportAsync(
        Guid institutionId,
        string profileId,
        int profileVersion,
        string sourceSha256,
        CancellationToken cancellationToken = default);
    Task<AnalyzeImportResult> PersistAnalysisAsync(
        ImportAnalysisData analysis,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// The caller supplies both the ID generator and the commit time, so the store does not choose
    /// them itself.
    /// </summary>
    Task<CommitImportResult> CommitAsync(
        Guid batchId,
        IAssetIdGenerator assetIdGenerator,
        DateTimeOffset committedAt,
        CancellationToken cancellationToken = default);
    Task<ImportReportData> GetReportDataAsync(
        Guid batchId,
        CancellationToken cancellationToken = default);
}
