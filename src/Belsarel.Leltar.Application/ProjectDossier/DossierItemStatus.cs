/*
 * Lists the five states a project dossier item can take.
 */
namespace Belsarel.Leltar.Application.ProjectDossier;

public enum DossierItemStatus
{
    Pending,
    Prepared,
    Signed,
    Submitted,
    NotApplicable
}
