/*
 * Immutable record pairing a versioned profile's symbology with its validation pattern.
 */
namespace Belsarel.Leltar.Domain.Sync;

public sealed record BootstrapBarcodeProfile(
    string Id,
    int Version,
    string Symbology,
    string ValidationPattern);
