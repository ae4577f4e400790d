/*
 * Carries one previewed export row as a record: the asset's source identifiers and name, its
 * existing, new and final notes, its expected and observed quantities, change and duplicate flags,
 * and its findings.
 */
using Belsarel.Leltar.Domain.MaintainerExports;

namespace Belsarel.Leltar.Application.MaintainerExports;

public sealed record MaintainerExportPreviewRow(
    Guid AssetId,
    int SourceRowNumber,
    string SourceAssetNumber,
    string SourceSubNumber,
    string InventoryNumber,
    string DisplayName,
    string DiscrepancyTypes,
    string ExistingNote,
    string NewNote,
    string FinalNote,
    string ExpectedQuantity,
    string ObservedQuantity,
    string UnitOfMeasure,
    string LocationSuggestion,
    bool WillChange,
    bool DuplicateWarning,
    IReadOnlyList<MaintainerExportFinding> Findings)
{
    /// <summary>
    /// These optional members sit outside the positional constructor, so callers set them with
    /// object initializers or with-expressions; left unset, the strings stay null and the flags
    /// false.
    /// </summary>
    public string? ManualNote { get; init; }

    public string? FinalQuantity { get; init; }

    public string? OriginalQuantity { get; init; }

    public bool QuantityWillChange { get; init; }

    public bool NoteWillChange { get; init; }
}
