/*
 * Immutable records carry sync data: a bootstrap package that pairs a payload with a hash string,
 * individual change records, and pages of changes bounded by cursors.
 */
namespace Belsarel.Leltar.Domain.Sync;

public sealed record BootstrapPackagePayload(
    int PackageSchemaVersion,
    int ProtocolVersion,
    Guid ServerId,
    BootstrapCycle Cycle,
    BootstrapInstitution Institution,
    BootstrapOperator Operator,
    IReadOnlyList<BootstrapLocation> Locations,
    IReadOnlyList<BootstrapAsset> Assets,
    IReadOnlyList<BootstrapAssetIdentifier> AssetIdentifiers,
    IReadOnlyList<BootstrapBarcodeProfile> BarcodeProfiles,
    BootstrapAssignment Assignment,
    long ServerCursor,
    DateTimeOffset GeneratedAt);

public sealed record BootstrapPackage(BootstrapPackagePayload Payload, string PackageHash);

/// <summary>
/// Record equality compares PayloadBytes by array reference, so two changes with identical byte
/// contents in separate arrays are not equal.
/// </summary>
public sealed record SyncChange(
    long Sequence,
    Guid CycleId,
    string EntityType,
    Guid EntityId,
    SyncChangeType ChangeType,
    DateTimeOffset OccurredAt,
    int PayloadVersion,
    byte[] PayloadBytes,
    string PayloadHashSha256);

/// <summary>
/// HasMore reports whether further changes follow ToCursor.
/// </summary>
public sealed record SyncChangePage(
    long FromCursor,
    long ToCursor,
    bool HasMore,
    IReadOnlyList<SyncChange> Changes);
