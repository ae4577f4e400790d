/*
 * Stores one identifier for an asset, keeping the value as given beside its normalized form; every
 * member is init-only.
 */
namespace Belsarel.Leltar.Domain;

public sealed class AssetIdentifier {
  public required Guid Id { get; init; }
  public required Guid AssetId { get; init; }
  public required string Type { get; init; }
  public required string Value { get; init; }
  public required string NormalizedValue { get; init; }
  public required string Source { get; init; }
  public Guid? ImportBatchId { get; init; }
  public required DateTimeOffset CreatedAt { get; init; }
}
