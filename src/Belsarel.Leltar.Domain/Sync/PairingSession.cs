/*
 * Immutable pairing-session record; generated equality compares TokenHash by array reference, not
 * contents.
 */
namespace Belsarel.Leltar.Domain.Sync;

public sealed record PairingSession(
    Guid Id,
    Guid ServerId,
    byte[] TokenHash,
    DateTimeOffset CreatedAt,
    DateTimeOffset ExpiresAt,
    DateTimeOffset? ConsumedAt,
    PairingSessionStatus Status
);
