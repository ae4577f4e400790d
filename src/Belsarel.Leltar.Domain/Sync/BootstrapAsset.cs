/*
 * Immutable asset record; omitted arguments leave TrackingMode as "Barcode" and InventoryNumber
 * and both source numbers null.
 */
namespace Belsarel.Leltar.Domain.Sync;

public sealed record BootstrapAsset(
    Guid Id,
    Guid? ExpectedLocationId,
    string DisplayName,
    decimal? ExpectedQuantity,
    string UnitOfMeasure,
    bool IsActive,
    string TrackingMode = "Barcode",
    string? InventoryNumber = null,
    string? SourceAssetNumber = null,
    string? SourceSubNumber = null);
