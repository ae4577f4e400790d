/*
 * Captures one event against an entity, named by a string EntityId, with an actor and optional
 * JSON payload text; fixed after initialization.
 */
namespace Belsarel.Leltar.Domain;

public sealed class AuditEntry {
  public required Guid Id { get; init; }
  public required DateTimeOffset OccurredAt { get; init; }
  public required string EventType { get; init; }
  public required string EntityType { get; init; }
  public required string EntityId { get; init; }
  public Guid? ImportBatchId { get; init; }
  public required string Actor { get; init; }
  public string? PayloadJson { get; init; }
}
