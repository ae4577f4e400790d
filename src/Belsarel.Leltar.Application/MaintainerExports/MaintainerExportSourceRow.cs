/*
 * Immutable records each carrying one workbook row, with cell values kept as strings and flags
 * marking cells that held formulas.
 */
using System;

namespace Belsarel.Leltar.Application.MaintainerExports;

public sealed record MaintainerExportSourceRow(
    Guid AssetId,
    int SourceRowNumber,
    string SourceAssetNumber,
    string SourceSubNumber,
    string InventoryNumber,
    string DisplayName,
    string SourceNoteRaw,
    string ExpectedQuantity,
    string UnitOfMeasure,
    string DiscrepancyTypes,
    string ObservedQuantity,
    string LocationSuggestion)
{
    /// <summary>
    /// Init-only and outside the positional list: set by object initializer, absent from
    /// deconstruction, yet part of value equality.
    /// </summary>
    public string AutomaticLocationNote { get; init; }
}

public sealed record WorkbookSourceRow(
    int SourceRowNumber,
    string SourceAssetNumber,
    string SourceSubNumber,
    string OriginalNote,
    bool NoteHasFormula)
{
    public string OriginalQuantity { get; init; }
    public bool QuantityHasFormula { get; init; }
}
