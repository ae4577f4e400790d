/*
 * Exercises MaintainerExportService end to end against a temporary SQLite database and a generated
 * workbook. Notes and quantities are saved per asset row, previewed with AnalyzeAsync and written
 * by ExportAsync into a new workbook file. Each test must call SetUpAsync first, because it writes
 * the workbook and seeds the cycle with the workbook's SHA-256 hash. It also builds the service
 * and the resolved return profile that the helpers use. The tests check the written cells, the
 * batch and write rows stored in the database, and refusals for a wrong source file, an existing
 * target, a formula cell and a malformed quantity.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using Belsarel.Leltar.Application.Imports;
using Belsarel.Leltar.Application.MaintainerExports;
using Belsarel.Leltar.Domain.MaintainerExports;
using Belsarel.Leltar.Infrastructure.ImportProfiles;
using Belsarel.Leltar.Infrastructure.MaintainerExports;

namespace Belsarel.Leltar.Tests;

public sealed class MaintainerReturnTests : IDisposable
{
    private readonly TestDatabase _database = new();
    private readonly Guid _cycleId = Guid.NewGuid(), _chair = Guid.NewGuid(), _table = Guid.NewGuid();
    private string _workbook = "";
    private MaintainerExportService _service = null!;
    private MaintainerExportProfile _profile = null!;

    public void Dispose() => _database.Dispose();

    /// <summary>
    /// chairNote becomes column G of the chair's row (row 2). When importedHashOf is given, that
    /// other file's hash is stored as the imported one, so the real workbook no longer matches.
    /// </summary>
    private async Task SetUpAsync(object chairNote, string? importedHashOf = null)
    {
        // Writes a header plus two data rows, both in area K1 with column F empty: the chair at
        // row 2 with expected quantity 2, and the table at row 3 with 1.5.
        _workbook = TestWorkbook.Write("Leltár", [TestProfiles.HeaderRow, ["K1", "100", "0", "Szék", 2, null, chairNote], ["K1", "101", "0", "Asztal", 1.5, null, null]]);
        await _database.InitializeAsync();
        var (institution, k2, now) = (Guid.NewGuid(), Guid.NewGuid(), DateTimeOffset.UtcNow);
        // Upper-case hex SHA-256 of the file bytes, seeded as the import source file hash.
        var hash = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(importedHashOf ?? _workbook)));
        // A plain text note is stored as the chair's raw note. A formula note or a non-string note
        // is stored as "0" instead. Asset rows 2 and 3 match the workbook rows.
        var k1 = _database.SeedCycle(_cycleId, institution, hash, TestProfiles.ImportJson(),
            (_chair, 2, "Szék", chairNote is string text && !text.StartsWith('=') ? text : "0"), (_table, 3, "Asztal", null));
        // A second location K2 and a LocationMismatch discrepancy on the table. The export turns
        // these into the note "Másik leltárkörzetben megtalálva: K2 Tornaterem" on row 3.
        _database.Insert("locations", new { id = k2, institution_id = institution, source_area_code = "K2", display_name = "Tornaterem", display_name_raw = "Tornaterem", created_at = now });
        _database.AddDiscrepancy(_cycleId, k2, "LocationMismatch", _table, null);
        // A QuantityCount observation of 3 for the chair in K1.
        _database.Insert("observations", new { id = Guid.NewGuid(), event_id = Guid.NewGuid(), cycle_id = _cycleId, location_id = k1, type = "QuantityCount", asset_id = _chair,
            mobile_claim_status = "None", counted_quantity = "3", occurred_at_device = now, received_at = now });
        _service = new MaintainerExportService(new SqliteMaintainerReturnStore(_database.Database), new XlsxMaintainerWorkbookGateway(), new SystemClock());
        _profile = await _service.ResolveProfileAsync(_cycleId, TestProfiles.ReturnTemplate());
    }

    private string Target() => Path.Combine(Path.GetTempPath(), $"leltar-return-{Guid.NewGuid():N}.xlsx");

    /// <summary>
    /// Runs a full analysis and returns the preview row for the given asset. Single throws if that
    /// asset has no row or more than one.
    /// </summary>
    private Task<MaintainerExportPreviewRow> PreviewAsync(Guid assetId) =>
        _service.AnalyzeAsync(_cycleId, _workbook, _profile).ContinueWith(preview => preview.Result.Rows.Single(row => row.AssetId == assetId));

    [Fact]
    public async Task Export_writes_notes_and_quantities_into_a_copy_of_the_source()
    {
        await SetUpAsync("régi");
        await _service.SaveNoteAsync(_cycleId, _chair, 2, "Címke hiányzik");
        await _service.SaveQuantityAsync(_cycleId, _chair, 2, "3");
        // The saved quantity "3" already shows as the preview's observed quantity before anything
        // is written.
        Assert.Equal("3", (await PreviewAsync(_chair)).ObservedQuantity);

        var result = await _service.ExportAsync(_cycleId, _workbook, Target(), _profile, TestProfiles.ImportJson());

        Assert.True(result.Validation.IsValid);
        // Two rows change: the chair gets a quantity and a note, and the table gets only the
        // location-mismatch note.
        Assert.Equal(2, result.ModifiedRowCount);
        var rows = (await new XlsxWorkbookImportReader().ReadAsync(result.TargetPath, TestProfiles.Import())).Rows;
        // The new note is appended to the existing "régi" with the template's " - " separator.
        Assert.Equal(("3", "régi - Címke hiányzik"), (rows[0].Values["F"], rows[0].Values["G"]));
        Assert.Equal(("", "Másik leltárkörzetben megtalálva: K2 Tornaterem"), (rows[1].Values["F"], rows[1].Values["G"]));
        // Read-only columns D and E keep their source values.
        Assert.Equal(("Szék", "2"), (rows[0].Values["D"], rows[0].Values["E"]));
        // The target has the same package entries, in the same order, as the source workbook.
        using (var source = ZipFile.OpenRead(_workbook))
        using (var target = ZipFile.OpenRead(result.TargetPath))
            Assert.Equal(source.Entries.Select(entry => entry.FullName), target.Entries.Select(entry => entry.FullName));
        // Expects one batch marked Ready and one write row per modified row, here 2.
        Assert.Equal("Ready", _database.Scalar("SELECT status FROM maintainer_export_batches"));
        Assert.Equal(2L, _database.Scalar("SELECT COUNT(*) FROM maintainer_export_writes"));
    }

    [Fact]
    public async Task A_workbook_other_than_the_imported_one_is_refused()
    {
        // The stored hash comes from a different workbook that has only a header row, so the real
        // workbook fails the hash check.
        await SetUpAsync("régi", importedHashOf: TestWorkbook.Write("Leltár", [TestProfiles.HeaderRow]));
        var target = Target();

        Assert.Contains((await _service.AnalyzeAsync(_cycleId, _workbook, _profile)).Findings, finding => finding.Code == "SOURCE_FILE_HASH_MISMATCH");
        // Export fails validation before anything is created, so the target file does not exist
        // afterwards.
        Assert.Equal("EXPORT_VALIDATION_FAILED", (await Assert.ThrowsAsync<InvalidOperationException>(() => _service.ExportAsync(_cycleId, _workbook, target, _profile, "{}"))).Message);
        Assert.False(File.Exists(target));
    }

    [Fact]
    public async Task A_formula_note_cell_blocks_its_row()
    {
        // "=B2&C2" is written as a formula in G2, the note column, so a note for that row is
        // blocked.
        await SetUpAsync("=B2&C2");
        await _service.SaveNoteAsync(_cycleId, _chair, 2, "Címke hiányzik");

        Assert.Contains((await PreviewAsync(_chair)).Findings, finding => finding.Code == "TARGET_CELL_FORMULA_NOT_ALLOWED" && finding.Blocking);
    }

    [Fact]
    public async Task Notes_and_quantities_follow_the_rules_of_the_return()
    {
        await SetUpAsync("régi");
        var existing = Target();
        // An empty file already at the target path makes the export refuse with
        // TARGET_ALREADY_EXISTS.
        File.WriteAllText(existing, "");
        Assert.Equal("TARGET_ALREADY_EXISTS", (await Assert.ThrowsAsync<InvalidOperationException>(() => _service.ExportAsync(_cycleId, _workbook, existing, _profile, "{}"))).Message);
        // A quantity containing both "." and "," is rejected with InvalidDataException.
        await Assert.ThrowsAsync<InvalidDataException>(() => _service.SaveQuantityAsync(_cycleId, _chair, 2, "1.000,5"));

        await _service.SaveNoteAsync(_cycleId, _chair, 2, "Címke hiányzik");
        // The removal comes back as version 2 marked as removed. The preview then has no new note.
        var removed = await _service.RemoveNoteAsync(_cycleId, _chair, 2);
        Assert.Equal((2, true), (removed.Version, removed.IsRemoved));
        Assert.Null((await PreviewAsync(_chair)).NewNote);

        // A note equal to the existing cell text "régi" is flagged as a duplicate and leaves the
        // row unchanged.
        await _service.SaveNoteAsync(_cycleId, _chair, 2, "régi");
        var duplicate = await PreviewAsync(_chair);
        Assert.True(duplicate.DuplicateWarning);
        Assert.False(duplicate.WillChange);
    }
}
