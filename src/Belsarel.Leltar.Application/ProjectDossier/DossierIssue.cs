/*
 * Immutable record of one issue, flagging whether it needs a document and whether it is resolved.
 */
namespace Belsarel.Leltar.Application.ProjectDossier;

public sealed record DossierIssue(
    Guid Id,
    string Kind,
    string Description,
    bool RequiresDocument,
    bool Resolved,
    Guid? LocationId = null,
    Guid? AssetId = null)
{
    /// <summary>
    /// Set only through an object initializer or with-expression; otherwise it stays null.
    /// </summary>
    public Guid? SupportingAttachmentId { get; init; }
}
