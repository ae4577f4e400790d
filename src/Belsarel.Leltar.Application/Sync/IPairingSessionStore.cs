/*
 * Declares storage for pairing sessions: add a session, optionally with its configuration, look
 * one up by id, complete it, or mark it expired.
 */
using Belsarel.Leltar.Domain.Sync;

namespace Belsarel.Leltar.Application.Sync;

public interface IPairingSessionStore
{
    Task AddAsync(PairingSession session, CancellationToken cancellationToken = default);
    Task AddAsync(PairingSession session, PairingConfiguration configuration, CancellationToken cancellationToken = default);
    Task<PairingSession?> GetAsync(Guid sessionId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Reports its outcome as one of the four PairingCompletionResult values; createDevice is a
    /// caller-supplied function from MobileDevice to MobileDevice.
    /// </summary>
    Task<PairingCompletionResult> CompleteAsync(
        Guid sessionId,
        DateTimeOffset consumedAt,
        Guid installationId,
        Func<MobileDevice, MobileDevice> createDevice,
        CancellationToken cancellationToken = default);
    Task MarkExpiredAsync(Guid sessionId, DateTimeOffset expiredAt, CancellationToken cancellationToken = default);
}

public enum PairingCompletionResult
{
    Completed,
    AlreadyConsumed,
    Expired,
    NotFound
}
