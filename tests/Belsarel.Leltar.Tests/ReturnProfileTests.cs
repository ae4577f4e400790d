/*
 * Checks ReturnProfileFactory.FromImport, which derives a return profile from the import profile
 * JSON and the return template. Also checks MaintainerExportService's static note composition.
 */
using Belsarel.Leltar.Application.MaintainerExports;

namespace Belsarel.Leltar.Tests;

public sealed class ReturnProfileTests
{
    [Fact]
    public void The_import_profile_gives_a_return_profile_that_writes_only_quantity_and_note()
    {
        var profile = ReturnProfileFactory.FromImport(TestProfiles.ImportJson(), TestProfiles.ReturnTemplate());

        // Only the quantity (F) and note (G) columns are writable and the rest stay read-only.
        // Headers are taken from the import mappings.
        Assert.Equal(["F", "G"], profile.WritableColumns);
        Assert.Equal(["A", "B", "C", "D", "E"], profile.ReadOnlyColumns);
        Assert.Equal("Megjegyzés", profile.ExpectedNoteHeader);
        Assert.Equal("Eszközszám", profile.Headers["B"]);
        Assert.Equal(["B"], profile.RowDetectionColumns);
        MaintainerExportService.ValidateProfile(profile);
    }

    [Fact]
    public void A_profile_without_a_note_column_and_note_composition()
    {
        // Mapping column G to a field other than SourceNoteRaw leaves no note column, which
        // FromImport rejects.
        Assert.Throws<InvalidDataException>(() => ReturnProfileFactory.FromImport(TestProfiles.ImportJson(noteField: "Other"), TestProfiles.ReturnTemplate()));
        Assert.Equal("régi - új", MaintainerExportService.ComposeNote("régi", "új", " - "));
        // An old note of "..." is replaced by the new note, and a null new note keeps the old one.
        Assert.Equal("új", MaintainerExportService.ComposeNote("...", "új", " - "));
        Assert.Equal("régi", MaintainerExportService.ComposeNote("régi", null, " - "));
    }
}
