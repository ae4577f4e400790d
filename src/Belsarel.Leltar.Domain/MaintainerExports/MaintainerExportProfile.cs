namespace Belsarel.Leltar.Domain.MaintainerExports;

/// <summary>
/// Defines the fixed layout and safety rules for a maintainer workbook export.
/// </summary>
public sealed record MaintainerExportProfile(
    string ProfileId,
    int Version,
    string DisplayName,
    string Status,
    bool ExportEnabled,
    string SourceImportProfileId,
    int SourceImportProfileVersion,
    string WorksheetName,
    int HeaderRowNumber,
    int ExpectedBusinessColumnCount,
    IReadOnlyList<string> SourceBusinessKeyColumns,
    string NoteColumn,
    string ExpectedNoteHeader,
    IReadOnlyList<string> WritableColumns,
    IReadOnlyList<string> ReadOnlyColumns,
    bool SourceHashMustMatchImport,
    string OutputMode,
    string ExistingNotePolicy,
    string AppendSeparator,
    bool AllowNewWorksheet,
    bool AllowColumnInsertion,
    bool AllowRowInsertion,
    bool AllowRowDeletion,
    bool AllowFormulaChange,
    bool AllowSourceOverwrite)
{
    /// <summary>
    /// Quantity column inside the workbook.
    /// </summary>
    public required string QuantityColumn { get; init; }

    /// <summary>
    /// Headers inside the workbook.
    /// </summary>
    public required IReadOnlyDictionary<string, string> Headers { get; init; }

    /// <summary>
    /// Columns used to detect data rows.
    /// </summary>
    public required IReadOnlyList<string> RowDetectionColumns { get; init; }
}
