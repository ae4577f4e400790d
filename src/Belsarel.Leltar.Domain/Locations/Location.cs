/*
 * Describes a location within an institution, keyed by a source area code; only DisplayName and
 * ArchivedAt are settable later.
 */
namespace Belsarel.Leltar.Domain;

public sealed class Location {
  public required Guid Id { get; init; }
  public required Guid InstitutionId { get; init; }
  public required string SourceAreaCode { get; init; }
  public required string DisplayName { get; set; }
  public required string DisplayNameRaw { get; init; }
  public required DateTimeOffset CreatedAt { get; init; }
  public DateTimeOffset? ArchivedAt { get; set; }
}
