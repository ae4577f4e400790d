using Belsarel.Leltar.Application.BarcodeLinks;
using Belsarel.Leltar.Application.ManualLocations;
using Belsarel.Leltar.Infrastructure.BarcodeLinks;
using Belsarel.Leltar.Infrastructure.ManualLocations;

namespace Belsarel.Leltar.Tests;

public sealed class ManualLinkAndLocationTests : IDisposable
{
    private readonly TestDatabase _database = new();
    private readonly Guid _cycleId = Guid.NewGuid(), _chair = Guid.NewGuid(), _table = Guid.NewGuid(), _unknown = Guid.NewGuid(), _mismatch = Guid.NewGuid();
    private readonly ManualLocationService _locations;
    private readonly ManualBarcodeLinkService _links;

    public ManualLinkAndLocationTests()
    {
        _database.InitializeAsync().Wait();
        var (institution, fileId, batchId, k1, runId, observationId, now) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), DateTimeOffset.UtcNow);
        _database.Insert("import_source_files", new { id = fileId, file_name = "leltar.xlsx", sha256 = "00", size_bytes = 1, observed_at = now });
        _database.Insert("import_batches", new { id = batchId, institution_id = institution, import_source_file_id = fileId, status = "Committed", source_row_count = 2, created_at = now, profile_id = "idea", profile_version = 1 });
        _database.Insert("cycles", new { id = _cycleId, institution_id = institution, import_batch_id = batchId, code = "2026", display_name = "Főleltár 2026", status = "Active", created_at = now });
        _database.Insert("locations", new { id = k1, institution_id = institution, source_area_code = "K1", display_name = "Iroda", display_name_raw = "Iroda", created_at = now });
        foreach (var (id, row, name, inventory) in new[] { (_chair, 2, "Szék", "L-0100"), (_table, 3, "Asztal", "L-0101") })
            _database.Insert("assets", new { id, institution_id = institution, current_location_id = k1, source_asset_number = (99 + row).ToString(), source_sub_number = "0",
                inventory_number = inventory, display_name = name, display_name_raw = name, source_row_number = row, import_batch_id = batchId, created_at = now, updated_at = now });
        _database.Insert("bootstrap_assignments", new { id = Guid.NewGuid(), device_id = Guid.NewGuid(), cycle_id = _cycleId, operator_id = Guid.NewGuid(), assigned_at = now, status = "Active" });
        _database.Insert("evaluation_runs", new { id = runId, cycle_id = _cycleId, location_id = k1, trigger_event_id = Guid.NewGuid(), created_at = now, input_sha256 = "", result_sha256 = "" });
        _database.Insert("observations", new { id = observationId, event_id = Guid.NewGuid(), cycle_id = _cycleId, location_id = k1, type = "Scan", resolution = "Unknown",
            mobile_claim_status = "None", raw_value = " abc-123 ", barcode_format = "Code128", occurred_at_device = now, received_at = now });
        foreach (var (id, type) in new[] { (_unknown, "UnknownIdentifier"), (_mismatch, "LocationMismatch") })
            _database.Insert("discrepancies", new { id, evaluation_run_id = runId, cycle_id = _cycleId, location_id = k1, type, observation_id = observationId, stable_key = type, created_at = now });
        _locations = new ManualLocationService(new SqliteManualLocationStore(_database.Database));
        _links = new ManualBarcodeLinkService(new SqliteManualBarcodeLinkStore(_database.Database));
    }

    public void Dispose() => _database.Dispose();

    [Fact]
    public async Task A_new_manual_location_joins_the_cycle_and_the_active_assignments()
    {
        var result = await _locations.AddAsync(new(_cycleId, " K9 ", "Tornaterem", "Leltárfelelős"));

        Assert.Equal((ManualLocationAddStatus.Created, "K9", 1), (result.Status, result.Code, result.AssignedDeviceCount));
        Assert.Equal(1L, _database.Scalar("SELECT COUNT(*) FROM sync_changes WHERE entity_type = 'Location'"));
        Assert.Equal(1L, _database.Scalar($"SELECT COUNT(*) FROM bootstrap_assignment_locations WHERE location_id = '{result.LocationId}'"));
    }

    [Fact]
    public async Task Manual_locations_are_refused_when_present_renamed_or_malformed()
    {
        Assert.Equal(ManualLocationAddStatus.Created, (await _locations.AddAsync(new(_cycleId, "K1", "Iroda", "Leltárfelelős"))).Status);
        Assert.Equal(ManualLocationAddStatus.AlreadyInCycle, (await _locations.AddAsync(new(_cycleId, "K1", "Iroda", "Leltárfelelős"))).Status);
        var renamed = await _locations.AddAsync(new(_cycleId, "K1", "Tanári", "Leltárfelelős"));
        Assert.Equal((ManualLocationAddStatus.ExistingNameMismatch, "Iroda"), (renamed.Status, renamed.DisplayName));
        await Assert.ThrowsAsync<ArgumentException>(() => _locations.AddAsync(new(_cycleId, "K2", " ", "Leltárfelelős")));
        await Assert.ThrowsAsync<ArgumentException>(() => _locations.AddAsync(new(_cycleId, "K2", "Tor\u0007na", "Leltárfelelős")));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _locations.AddAsync(new(Guid.NewGuid(), "K2", "Tornaterem", "Leltárfelelős")));
    }

    [Fact]
    public async Task An_unknown_barcode_is_linked_once_to_one_asset()
    {
        var created = await _links.LinkAsync(new(_cycleId, _unknown, _chair, "Leltárfelelős"));
        Assert.Equal((ManualBarcodeLinkStatus.Created, 1, "CREATED"), (created.Status, created.SyncChangeCount, created.ResultCode));
        Assert.Equal("ABC-123", _database.Scalar($"SELECT normalized_value FROM asset_identifiers WHERE id = '{created.AssetIdentifierId}'"));
        Assert.Equal(1L, _database.Scalar("SELECT COUNT(*) FROM sync_changes WHERE entity_type = 'AssetIdentifier'"));

        var again = await _links.LinkAsync(new(_cycleId, _unknown, _chair, "Leltárfelelős"));
        Assert.Equal((ManualBarcodeLinkStatus.AlreadyLinkedToSelectedAsset, created.AssetIdentifierId), (again.Status, again.AssetIdentifierId));
        Assert.Equal(ManualBarcodeLinkStatus.ConflictWithDifferentAsset, (await _links.LinkAsync(new(_cycleId, _unknown, _table, "Leltárfelelős"))).Status);
        Assert.Equal(ManualBarcodeLinkStatus.NotEligible, (await _links.LinkAsync(new(_cycleId, _mismatch, _table, "Leltárfelelős"))).Status);
    }

    [Fact]
    public async Task Asset_search_matches_pages_and_checks_its_query()
    {
        var found = await _links.SearchAssetsAsync(new(_cycleId, "l-0101"));
        Assert.Equal(("Asztal", "K1", "Iroda"), (found.Items.Single().DisplayName, found.Items.Single().LocationCode, found.Items.Single().LocationName));
        var page = await _links.SearchAssetsAsync(new(_cycleId, "", Offset: 1, Take: 1));
        Assert.Equal((2, "Asztal"), (page.TotalCount, page.Items.Single().DisplayName));

        await Assert.ThrowsAsync<ArgumentException>(() => _links.SearchAssetsAsync(new(_cycleId, new string('x', 201))));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => _links.SearchAssetsAsync(new(_cycleId, "szék", Take: 0)));
    }
}
