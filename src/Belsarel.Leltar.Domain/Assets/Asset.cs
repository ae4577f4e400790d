/*
 * Holds one asset record tied to an institution and an import batch; required members must be set
 * in the object initializer, and init-only members cannot change afterwards.
 */
namespace Belsarel.Leltar.Domain;

public sealed class Asset {
  public required Guid Id { get; init; }
  public required Guid InstitutionId { get; init; }
  public Guid? CurrentLocationId { get; set; }
  public required string SourceAssetNumber { get; init; }
  public required string SourceSubNumber { get; init; }
  /// <summary>
  /// Settable after creation, unlike the source asset and sub numbers above, which stay fixed once
  /// initialized.
  /// </summary>
  public string? InventoryNumber { get; set; }
  /// <summary>
  /// DisplayName can be reassigned later, while DisplayNameRaw keeps the value given at creation.
  /// </summary>
  public required string DisplayName { get; set; }
  public required string DisplayNameRaw { get; init; }
  public string? SecondaryDescriptionRaw { get; init; }
  public string? SerialNumber { get; init; }
  public DateOnly? ActivationDate { get; init; }
  public string? ActivationDateRaw { get; init; }
  public decimal? ExpectedQuantity { get; init; }
  public decimal? InventoryQuantity { get; init; }
  public string? UnitOfMeasure { get; init; }
  public string? AssignedPersonNameRaw { get; init; }
  public string? SourceNoteRaw { get; init; }
  public required uint SourceRowNumber { get; init; }
  public required Guid ImportBatchId { get; init; }
  public required DateTimeOffset CreatedAt { get; init; }
  public required DateTimeOffset UpdatedAt { get; set; }
  public DateTimeOffset? ArchivedAt { get; set; }
}
