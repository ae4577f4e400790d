/*
 * Records batches of events from an authenticated mobile device and answers each event with an
 * acknowledgement. The batch is checked as a whole first. Each event is then validated, its
 * encoded envelope hashed, and a receipt offered to the store, which returns either the new
 * receipt or the one already held for that event id. Acknowledgements come from the stored
 * receipt, so a resent event gets its first outcome back. EvidencePhotoPolicy separately checks an
 * uploaded JPEG's size, checksum, dimensions and metadata.
 */
using Belsarel.Leltar.Domain.Sync;

namespace Belsarel.Leltar.Application.Sync;

/// <summary>
/// Carries a machine-readable code next to the message; ValidateRequest throws it before any event
/// is handled.
/// </summary>
public sealed class SyncRequestValidationException(string code, string message) : Exception(message)
{
    public string Code { get; } = code;
}

public sealed class EventIngestionService(
    IMobileEventReceiptStore receipts,
    IEventEnvelopeEncoder encoder,
    ISyncHashProvider hashes,
    ISyncClock clock,
    IMobileEventPolicy policy)
{
    public async Task<EventBatchResult> IngestAsync(
        Guid authenticatedDeviceId,
        IReadOnlyList<MobileEventEnvelope> events,
        string? requestId,
        CancellationToken cancellationToken = default)
    {
        ValidateRequest(authenticatedDeviceId, events, requestId);
        var acknowledgements = new List<EventAcknowledgement>(events.Count);

        foreach (var envelope in events)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var validation = ValidateEvent(authenticatedDeviceId, envelope);
            var receivedAt = clock.UtcNow;
            var payloadHash = hashes.ComputeHash(encoder.Encode(envelope));
            // A failed event from the authenticated device is rejected for good, while one naming
            // another device is quarantined. Since ValidateEvent tests the device first, every
            // such event carries EVENT_DEVICE_MISMATCH.
            var status = validation.IsValid
                ? MobileEventProcessingStatus.Accepted
                : envelope.DeviceId == authenticatedDeviceId
                    ? MobileEventProcessingStatus.PermanentlyRejected
                    : MobileEventProcessingStatus.Quarantined;

            // The receipt is filed under the authenticated device id, not the id the envelope
            // claims.
            var candidate = new MobileEventReceipt(
                envelope.EventId,
                authenticatedDeviceId,
                envelope.CycleId,
                envelope.EventType,
                payloadHash,
                receivedAt,
                status,
                validation.ResultCode,
                requestId);
            var stored = await receipts.AddOrGetAsync(candidate, envelope, cancellationToken).ConfigureAwait(false);
            acknowledgements.Add(CreateAcknowledgement(stored, payloadHash));
        }

        return new EventBatchResult(acknowledgements);
    }

    private EventValidationResult ValidateEvent(Guid authenticatedDeviceId, MobileEventEnvelope envelope)
    {
        if (envelope.DeviceId != authenticatedDeviceId)
        {
            return EventValidationResult.PermanentFailure("EVENT_DEVICE_MISMATCH");
        }
        if (envelope.ProtocolVersion != 1)
        {
            return EventValidationResult.PermanentFailure("PROTOCOL_UNSUPPORTED");
        }
        // The payload must hold 1 to 262144 bytes (256 KiB), and only envelopes that pass these
        // checks reach the policy.
        if (envelope.EventSchemaVersion <= 0 ||
            envelope.EventId == Guid.Empty ||
            envelope.CycleId == Guid.Empty ||
            envelope.OperatorId == Guid.Empty ||
            envelope.OccurredAtDevice == default ||
            !Enum.IsDefined(envelope.EventType) ||
            envelope.PayloadBytes is null ||
            envelope.PayloadBytes.Length == 0 ||
            envelope.PayloadBytes.Length > 262144)
        {
            return EventValidationResult.PermanentFailure("VALIDATION_FAILED");
        }

        return policy.Validate(envelope);
    }

    private EventAcknowledgement CreateAcknowledgement(ReceiptAddResult stored, byte[] candidateHash)
    {
        // A hash mismatch means the event id was already used for different contents, so Conflict
        // takes precedence over any stored status.
        if (!hashes.FixedTimeEquals(stored.Receipt.EnvelopeHash, candidateHash))
        {
            return new EventAcknowledgement(
                stored.Receipt.EventId,
                EventAcknowledgementStatus.Conflict,
                stored.Receipt.ReceivedAt,
                "EVENT_ID_CONFLICT",
                IdempotentReplay: false);
        }

        // Rejected and quarantined receipts both come back as Rejected, carrying their stored
        // result code.
        if (stored.Receipt.ProcessingStatus != MobileEventProcessingStatus.Accepted)
        {
            return new EventAcknowledgement(
                stored.Receipt.EventId,
                EventAcknowledgementStatus.Rejected,
                stored.Receipt.ReceivedAt,
                stored.Receipt.ResultCode,
                IdempotentReplay: !stored.Added);
        }

        // Example: the first send of an accepted event gives Accepted with IdempotentReplay false.
        // Resending the identical envelope finds the stored receipt with a matching hash and gives
        // Duplicate, IdempotentReplay true and the original ReceivedAt.
        var status = stored.Added
            ? EventAcknowledgementStatus.Accepted
            : EventAcknowledgementStatus.Duplicate;
        return new EventAcknowledgement(
            stored.Receipt.EventId,
            status,
            stored.Receipt.ReceivedAt,
            stored.Receipt.ResultCode,
            IdempotentReplay: !stored.Added);
    }

    private static void ValidateRequest(
        Guid authenticatedDeviceId,
        IReadOnlyList<MobileEventEnvelope> events,
        string? requestId)
    {
        if (authenticatedDeviceId == Guid.Empty)
        {
            throw new SyncRequestValidationException("DEVICE_UNAUTHORIZED", "An authenticated device is required.");
        }
        ArgumentNullException.ThrowIfNull(events);
        // A batch holds 1 to 100 events, and the request id, which is stored on each receipt, must
        // be non-blank and at most 128 characters.
        if (events.Count is < 1 or > 100)
        {
            throw new SyncRequestValidationException(
                "VALIDATION_FAILED",
                "An event batch must contain between 1 and 100 events.");
        }
        if (string.IsNullOrWhiteSpace(requestId) || requestId.Length > 128)
        {
            throw new SyncRequestValidationException("VALIDATION_FAILED", "A valid request identifier is required.");
        }
    }
}

/// <summary>
/// Checks a JPEG photo and returns its SHA-256 hash; each failure throws InvalidDataException.
/// </summary>
public static class EvidencePhotoPolicy
{
    public const int MaximumBytes = 122880;

    public static byte[] Validate(byte[] bytes, string sha256)
    {
        // The length check guarantees at least four bytes, so the start marker FF D8 and end
        // marker FF D9 can both be read; 122880 bytes is 120 KiB.
        if (bytes.Length is < 4 or > MaximumBytes || bytes[0] != 0xFF || bytes[1] != 0xD8 ||
            bytes[^2] != 0xFF || bytes[^1] != 0xD9)
        {
            throw new InvalidDataException("A fénykép nem megfelelő méretű JPEG-kép.");
        }

        var actual = System.Security.Cryptography.SHA256.HashData(bytes);
        if (!string.Equals(Convert.ToHexString(actual), sha256, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException("A fénykép sérült: az ellenőrző érték eltér.");
        }

        // Walks the segments after FF D8. Each is FF, any extra FF fill bytes, a marker byte, then
        // a big-endian length that counts its own two bytes, so offset + segmentLength lands on
        // the next FF. The walk stops at start-of-scan (DA) or end (D9).
        var offset = 2;
        var hasStartOfFrame = false;
        while (offset < bytes.Length - 2)
        {
            if (bytes[offset++] != 0xFF)
            {
                throw new InvalidDataException("Érvénytelen JPEG-szerkezet.");
            }
            while (offset < bytes.Length && bytes[offset] == 0xFF) offset++;
            if (offset >= bytes.Length) break;

            var marker = bytes[offset++];
            if (marker is 0xDA or 0xD9) break;
            if (offset + 2 > bytes.Length) throw new InvalidDataException("Hiányos fénykép.");

            var segmentLength = (bytes[offset] << 8) | bytes[offset + 1];
            if (segmentLength < 2 || offset + segmentLength > bytes.Length)
            {
                throw new InvalidDataException("Hiányos fénykép.");
            }

            // APP1 to APP15 and comment segments are refused, so metadata must be removed first;
            // APP0 passes.
            if (marker is >= 0xE1 and <= 0xEF or 0xFE)
            {
                throw new InvalidDataException("A fényképből előbb el kell távolítani a kiegészítő metaadatokat.");
            }
            // In C0 and C2 frame headers a precision byte follows the length, then height and
            // width as big-endian 16-bit values, each limited to 1 to 1600. A photo without such a
            // header fails the final check.
            if (marker is 0xC0 or 0xC2)
            {
                if (segmentLength < 8) throw new InvalidDataException("Hiányos képméret.");
                var height = (bytes[offset + 3] << 8) | bytes[offset + 4];
                var width = (bytes[offset + 5] << 8) | bytes[offset + 6];
                if (width is < 1 or > 1600 || height is < 1 or > 1600)
                {
                    throw new InvalidDataException("A fénykép legfeljebb 1600×1600 képpontos lehet.");
                }
                hasStartOfFrame = true;
            }

            offset += segmentLength;
        }

        if (!hasStartOfFrame) throw new InvalidDataException("A fénykép mérete nem olvasható.");
        return actual;
    }
}
