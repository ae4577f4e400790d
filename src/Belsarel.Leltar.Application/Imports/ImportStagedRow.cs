/*
 * Immutable records holding one staged worksheet row, with typed values beside their raw text, and
 * a draft import finding that may refer to a row snapshot by id.
 */
using Belsarel.Leltar.Domain.Imports;

namespace Belsarel.Leltar.Application.Imports;

/// <summary>
/// Nullable typed fields such as ActivationDate and ExpectedQuantity sit beside Raw strings, so the
/// source text survives even when the typed value is null.
/// </summary>
public sealed record ImportStagedRow(
    Guid Id,
    string WorksheetName,
    uint SourceRowNumber,
    IReadOnlyDictionary<string, ImportProfiles.WorkbookRawCellSnapshot> RawCells,
    string? InventoryAreaCode,
    string? InventoryAreaName,
    string? SourceAssetNumber,
    string? SourceSubNumber,
    string? InventoryNumber,
    string? DisplayName,
    string? DisplayNameRaw,
    string? SecondaryDescriptionRaw,
    string? SerialNumber,
    DateOnly? ActivationDate,
    string? ActivationDateRaw,
    decimal? ExpectedQuantity,
    string? ExpectedQuantityRaw,
    decimal? InventoryQuantity,
    string? InventoryQuantityRaw,
    string? UnitOfMeasure,
    string? AssignedPersonNameRaw,
    string? SourceNoteRaw);

/// <summary>
/// A null ImportRowSnapshotId leaves the finding tied to no row; OccurrenceCount has no range check
/// here.
/// </summary>
public sealed record ImportFindingDraft(
    Guid Id,
    Guid? ImportRowSnapshotId,
    string Code,
    ImportFindingSeverity Severity,
    string? TargetField,
    string? ColumnReference,
    string Message,
    int OccurrenceCount);
