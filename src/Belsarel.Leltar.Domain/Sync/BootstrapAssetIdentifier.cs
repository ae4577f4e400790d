/*
 * Immutable record tying one identifier, raw and normalized, to AssetId.
 */
namespace Belsarel.Leltar.Domain.Sync;

public sealed record BootstrapAssetIdentifier(
    Guid Id,
    Guid AssetId,
    string Type,
    string Value,
    string NormalizedValue);
