/*
 * Authenticates a mobile device from a credential of the form "<32 hex digit id>.<secret>". The id
 * part selects the stored device, and the whole string is hashed and compared in fixed time with
 * the stored hash. Only after that match is revocation checked and the last-seen time written.
 */
using Belsarel.Leltar.Domain.Sync;
using System.Text;

namespace Belsarel.Leltar.Application.Sync;

public sealed class DeviceAccessService(IMobileDeviceStore devices, ISyncHashProvider hashes, ISyncClock clock)
{
    public async Task<DeviceAuthenticationResult> AuthenticateAsync(
        string? credential,
        int protocolVersion,
        CancellationToken cancellationToken = default)
    {
        if (protocolVersion != 1)
        {
            return new(DeviceAuthenticationStatus.ProtocolUnsupported);
        }

        if (!TryReadDeviceId(credential, out var deviceId))
        {
            return new(DeviceAuthenticationStatus.Unauthorized);
        }

        var device = await devices.GetAsync(deviceId, cancellationToken).ConfigureAwait(false);
        if (device is null)
        {
            return new(DeviceAuthenticationStatus.Unauthorized);
        }

        // An unknown id and a wrong secret both give Unauthorized. The credential cannot be null
        // here because its id part was already parsed.
        var candidateHash = hashes.ComputeHash(Encoding.UTF8.GetBytes(credential!));
        if (!hashes.FixedTimeEquals(candidateHash, device.CredentialHash))
        {
            return new(DeviceAuthenticationStatus.Unauthorized);
        }
        // This runs after the hash match, so only a holder of the right credential learns the
        // device is revoked; either the status or a RevokedAt stamp counts.
        if (device.Status == MobileDeviceStatus.Revoked || device.RevokedAt is not null)
        {
            return new(DeviceAuthenticationStatus.Revoked);
        }

        var now = clock.UtcNow;
        await devices.UpdateLastSeenAsync(device.Id, now, cancellationToken).ConfigureAwait(false);
        return new(DeviceAuthenticationStatus.Authenticated, device with { LastSeenAt = now });
    }

    public Task<bool> RevokeAsync(Guid deviceId, CancellationToken cancellationToken = default)
        => devices.RevokeAsync(deviceId, clock.UtcNow, cancellationToken);

    private static bool TryReadDeviceId(string? credential, out Guid deviceId)
    {
        deviceId = Guid.Empty;
        if (string.IsNullOrWhiteSpace(credential)) return false;

        // Enforce one canonical representation and lengths before string parsing.
        if (credential.Length != 76) return false;

        // With 76 characters and the only dot at index 32, the first 32 characters must be a Guid
        // in "N" form and 43 characters follow the dot.
        var separator = credential.IndexOf('.', StringComparison.Ordinal);
        return separator == 32 &&
               credential.IndexOf('.', separator + 1) < 0 &&
               Guid.TryParseExact(
                   credential.AsSpan(0, separator),
                   "N",
                   out deviceId);
    }
}
