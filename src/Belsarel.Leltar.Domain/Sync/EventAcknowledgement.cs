/*
 * Immutable record describing how the server acknowledged one event, identified by its id.
 */
namespace Belsarel.Leltar.Domain.Sync;

public sealed record EventAcknowledgement(
    Guid EventId,
    EventAcknowledgementStatus Status,
    DateTimeOffset ServerReceivedAt,
    string? ResultCode,
    bool IdempotentReplay);
