/*
 * Links an asset to an assignment of a given type and source, valid from a start time; no member
 * can change after initialization.
 */
namespace Belsarel.Leltar.Domain;

public sealed class AssetAssignment {
  public required Guid Id { get; init; }
  public required Guid AssetId { get; init; }
  public required string AssignmentType { get; init; }
  public Guid? LocationId { get; init; }
  public string? PersonReference { get; init; }
  public required string Source { get; init; }
  public required DateTimeOffset ValidFrom { get; init; }
  public DateTimeOffset? ValidTo { get; init; }
}
