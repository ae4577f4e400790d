/*
 * Immutable records for a mobile device entry and a registration holding a subset of its fields,
 * without id, status, timestamps or credential bytes.
 */
namespace Belsarel.Leltar.Domain.Sync;

/// <summary>
/// Generated record equality compares CredentialHash by array reference, not by its contents.
/// </summary>
public sealed record MobileDevice(
    Guid Id,
    Guid DeviceInstallationId,
    string DisplayName,
    string Platform,
    string Manufacturer,
    string Model,
    string OsVersion,
    string AppVersion,
    int ProtocolVersion,
    MobileDeviceStatus Status,
    DateTimeOffset PairedAt,
    DateTimeOffset? LastSeenAt,
    DateTimeOffset? RevokedAt,
    byte[] CredentialHash,
    DateTimeOffset CreatedAt
);

public sealed record MobileDeviceRegistration(
    Guid DeviceInstallationId,
    string DisplayName,
    string Platform,
    string Manufacturer,
    string Model,
    string OsVersion,
    string AppVersion,
    int ProtocolVersion
);
