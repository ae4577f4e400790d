/*
 * Immutable record of one stored file's names, digest, size and kind, optionally linked to a
 * location or asset.
 */
namespace Belsarel.Leltar.Application.ProjectDossier;

public sealed record DossierAttachment(
    Guid Id,
    string OriginalName,
    string RelativePath,
    string Sha256,
    long SizeBytes,
    string Kind,
    DateTimeOffset AddedAt,
    Guid? LocationId = null,
    Guid? AssetId = null);
