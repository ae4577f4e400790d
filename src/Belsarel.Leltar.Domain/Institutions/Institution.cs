/*
 * Holds an institution whose Name and ArchivedAt can still change after creation.
 */
namespace Belsarel.Leltar.Domain;

public sealed class Institution {
  public required Guid Id { get; init; }
  public required string Name { get; set; }
  public required DateTimeOffset CreatedAt { get; init; }
  public DateTimeOffset? ArchivedAt { get; set; }
}
