/*
 * Maps one page of an attachment, by its id, to a location code.
 */
namespace Belsarel.Leltar.Application.ProjectDossier;

public sealed record DossierPdfPageAssignment(
    Guid AttachmentId,
    int PageNumber,
    string LocationCode);
