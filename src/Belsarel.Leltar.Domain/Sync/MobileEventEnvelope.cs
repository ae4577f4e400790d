/*
 * Immutable record holding one mobile event: protocol and schema versions, identifying ids,
 * device-side timestamp and raw payload bytes.
 */
namespace Belsarel.Leltar.Domain.Sync;

public sealed record MobileEventEnvelope(
    int ProtocolVersion,
    int EventSchemaVersion,
    Guid EventId,
    MobileEventType EventType,
    Guid CycleId,
    Guid DeviceId,
    Guid OperatorId,
    DateTimeOffset OccurredAtDevice,
    byte[] PayloadBytes);
