namespace Belsarel.Leltar.Domain.Imports;

/// <summary>
/// One staged source row: the row number within its worksheet and the
/// serialized raw cells.
/// </summary>
public sealed class ImportRowSnapshot
{
    public required Guid Id { get; init; }

    public required Guid ImportBatchId { get; init; }

    public required string WorksheetName { get; init; }

    /// <summary>
    /// Unsigned and counted within WorksheetName, so the same number can recur across worksheets of
    /// one batch.
    /// </summary>
    public required uint SourceRowNumber { get; init; }

    public required string RawCellsJson { get; init; }

    public required DateTimeOffset ImportedAt { get; init; }
}
