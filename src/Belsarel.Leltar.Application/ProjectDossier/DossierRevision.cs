/*
 * Immutable entry recording a revision number, time, action, reason and content digest.
 */
namespace Belsarel.Leltar.Application.ProjectDossier;

public sealed record DossierRevision(
    long Revision,
    DateTimeOffset CreatedAt,
    string Action,
    string Reason,
    string ContentDigest);
