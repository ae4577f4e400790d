/*
 * Immutable records for a maintainer export: a preview of source workbook rows with their
 * findings, per-asset note writes, and the validation result of the written workbook.
 */
using Belsarel.Leltar.Domain.MaintainerExports;

namespace Belsarel.Leltar.Application.MaintainerExports;

public sealed record MaintainerExportPreview(
    MaintainerExportCycleContext Context,
    string SourcePath,
    string SourceSha256,
    int TotalSourceRows,
    int ModifiedRowCount,
    int UnchangedRowCount,
    int ExistingNoteCount,
    int UnmappableDiscrepancyCount,
    IReadOnlyList<MaintainerExportPreviewRow> Rows,
    IReadOnlyList<MaintainerExportFinding> Findings,
    TimeSpan SourceAnalyzeDuration,
    TimeSpan PreviewBuildDuration)
{
    /// <summary>
    /// True only when neither the preview-level findings nor any row's findings hold a blocking
    /// entry; with no findings at all, All returns true, so export is allowed.
    /// </summary>
    public bool CanExport =>
        Findings.All(static finding => !finding.Blocking) &&
        Rows.SelectMany(static row => row.Findings).All(static finding => !finding.Blocking);
}

public sealed record WorkbookNoteWrite(
    Guid AssetId,
    int SourceRowNumber,
    string? OriginalNote,
    string NewNote,
    string FinalNote)
{
    /// <summary>
    /// Defaults to true, so a write stays enabled unless an initializer turns it off.
    /// </summary>
    public bool WriteNote { get; init; } = true;

    /// <summary>
    /// Stays null unless set in an object initializer.
    /// </summary>
    public string? Quantity { get; init; }
}

public sealed record WorkbookExportValidation(
    bool IsValid,
    string OutputSha256,
    string CanonicalContentSha256,
    int ReadOnlyCellDifferenceCount,
    int NoteCellDifferenceCount,
    int WorkbookStructureDifferenceCount,
    IReadOnlyList<string> ChangedPackageEntries,
    IReadOnlyList<MaintainerExportFinding> Findings,
    TimeSpan ExportDuration,
    TimeSpan ValidationDuration);
