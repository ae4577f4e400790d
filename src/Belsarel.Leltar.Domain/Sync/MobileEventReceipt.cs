/*
 * Immutable record of a received event: its ids, type, envelope hash, receive time, processing
 * status and optional result code.
 */
namespace Belsarel.Leltar.Domain.Sync;

public sealed record MobileEventReceipt(
    Guid EventId,
    Guid DeviceId,
    Guid CycleId,
    MobileEventType EventType,
    byte[] EnvelopeHash,
    DateTimeOffset ReceivedAt,
    MobileEventProcessingStatus ProcessingStatus,
    string? ResultCode,
    string? FirstRequestId);
