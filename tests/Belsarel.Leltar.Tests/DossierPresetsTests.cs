/*
 * Checks the built-in dossier presets: the Szombathely 2026 preset has two named phases and ten
 * checklist items, all pending, and the generic preset has exactly one phase.
 */
using Belsarel.Leltar.Application.ProjectDossier;

namespace Belsarel.Leltar.Tests;

public sealed class DossierPresetsTests
{
    [Fact]
    public void Presets_give_their_phases_and_checklists()
    {
        var szombathely = DossierPresets.Szombathely2026();
        Assert.Equal(["Főleltár", "Pótleltár"], szombathely.Phases.Select(phase => phase.Name));
        Assert.Equal(10, szombathely.Checklist.Length);
        Assert.All(szombathely.Checklist, item => Assert.Equal(DossierItemStatus.Pending, item.Status));
        Assert.Single(DossierPresets.Generic().Phases);
    }
}
