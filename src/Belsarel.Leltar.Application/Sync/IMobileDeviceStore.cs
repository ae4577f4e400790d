/*
 * Declares the mobile device store for lookup, last-seen updates and revocation, plus the four
 * outcomes of authenticating a device.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Belsarel.Leltar.Domain.Sync;

namespace Belsarel.Leltar.Application.Sync;

public interface IMobileDeviceStore
{
    /// <summary>
    /// The result is nullable, so callers must handle a device ID the store does not return.
    /// </summary>
    Task<MobileDevice?> GetAsync(Guid deviceId, CancellationToken cancellationToken = default);
    Task UpdateLastSeenAsync(Guid deviceId, DateTimeOffset lastSeenAt, CancellationToken cancellationToken = default);
    Task<bool> RevokeAsync(Guid deviceId, DateTimeOffset revokedAt, CancellationToken cancellationToken = default);
}

public enum DeviceAuthenticationStatus
{
    Authenticated,
    Unauthorized,
    Revoked,
    ProtocolUnsupported
}
