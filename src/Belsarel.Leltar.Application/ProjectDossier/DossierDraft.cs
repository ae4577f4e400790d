/*
 * Immutable record bundling a profile, phases and checklist, plus issues and PDF page assignments.
 */
namespace Belsarel.Leltar.Application.ProjectDossier;

public sealed record DossierDraft(
    DossierProfile Profile,
    DossierPhase[] Phases,
    DossierChecklistItem[] Checklist)
{
    /// <summary>
    /// Both optional arrays start empty rather than null when no initializer sets them.
    /// </summary>
    public DossierIssue[] Issues { get; init; } = [];
    public DossierPdfPageAssignment[] PdfPageAssignments { get; init; } = [];
}
