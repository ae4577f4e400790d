/*
 * Covers ManualLocationService and ManualBarcodeLinkService against a seeded SQLite database.
 * xUnit builds a new instance per test, so each test gets a fresh database. The constructor seeds
 * a cycle in location K1 with a chair and a table, and one Active bootstrap assignment. It also
 * adds a Scan observation with raw value " abc-123 ", tied to an UnknownIdentifier discrepancy
 * (_unknown) and a LocationMismatch discrepancy (_mismatch). The tests add manual locations, link
 * the scanned value to assets and search assets. They check result statuses and the rows written
 * to sync_changes, bootstrap_assignment_locations and asset_identifiers.
 */
using Belsarel.Leltar.Application.BarcodeLinks;
using Belsarel.Leltar.Application.ManualLocations;
using Belsarel.Leltar.Infrastructure.BarcodeLinks;
using Belsarel.Leltar.Infrastructure.ManualLocations;

namespace Belsarel.Leltar.Tests;

public sealed class ManualLinkAndLocationTests : IDisposable
{
    private readonly TestDatabase _database = new();
    private readonly Guid _cycleId = Guid.NewGuid(), _chair = Guid.NewGuid(), _table = Guid.NewGuid(), _unknown, _mismatch;
    private readonly ManualLocationService _locations;
    private readonly ManualBarcodeLinkService _links;

    public ManualLinkAndLocationTests()
    {
        // A constructor cannot await, so initialization is waited on synchronously; the schema
        // must exist before seeding.
        _database.InitializeAsync().Wait();
        var (observationId, now) = (Guid.NewGuid(), DateTimeOffset.UtcNow);
        // "00" is the stored source hash and no profile JSON is given. The chair is row 2 and the
        // table row 3, which SeedCycle turns into inventory numbers L-0100 and L-0101.
        var k1 = _database.SeedCycle(_cycleId, Guid.NewGuid(), "00", null, (_chair, 2, "Szék", null), (_table, 3, "Asztal", null));
        // There is one Active assignment, so a newly added location is expected to reach exactly
        // one device.
        _database.Insert("bootstrap_assignments", new { id = Guid.NewGuid(), device_id = Guid.NewGuid(), cycle_id = _cycleId, operator_id = Guid.NewGuid(), assigned_at = now, status = "Active" });
        // The raw value has surrounding spaces and lower case; the link test expects it stored as
        // "ABC-123".
        _database.Insert("observations", new { id = observationId, event_id = Guid.NewGuid(), cycle_id = _cycleId, location_id = k1, type = "Scan", resolution = "Unknown",
            mobile_claim_status = "None", raw_value = " abc-123 ", barcode_format = "Code128", occurred_at_device = now, received_at = now });
        _unknown = _database.AddDiscrepancy(_cycleId, k1, "UnknownIdentifier", null, observationId);
        _mismatch = _database.AddDiscrepancy(_cycleId, k1, "LocationMismatch", null, observationId);
        _locations = new ManualLocationService(new SqliteManualLocationStore(_database.Database));
        _links = new ManualBarcodeLinkService(new SqliteManualBarcodeLinkStore(_database.Database));
    }

    public void Dispose() => _database.Dispose();

    [Fact]
    public async Task A_new_manual_location_joins_the_cycle_and_the_active_assignments()
    {
        // The code " K9 " comes back trimmed as "K9".
        var result = await _locations.AddAsync(new(_cycleId, " K9 ", "Tornaterem", "Leltárfelelős"));

        Assert.Equal((ManualLocationAddStatus.Created, "K9", 1), (result.Status, result.Code, result.AssignedDeviceCount));
        Assert.Equal(1L, _database.Scalar("SELECT COUNT(*) FROM sync_changes WHERE entity_type = 'Location'"));
        Assert.Equal(1L, _database.Scalar($"SELECT COUNT(*) FROM bootstrap_assignment_locations WHERE location_id = '{result.LocationId}'"));
    }

    [Fact]
    public async Task Manual_locations_are_refused_when_present_renamed_or_malformed()
    {
        // K1 is already a seeded location named Iroda, yet the first add still reports Created.
        // Repeating it reports AlreadyInCycle, and another name for the same code reports
        // ExistingNameMismatch together with the stored name.
        Assert.Equal(ManualLocationAddStatus.Created, (await _locations.AddAsync(new(_cycleId, "K1", "Iroda", "Leltárfelelős"))).Status);
        Assert.Equal(ManualLocationAddStatus.AlreadyInCycle, (await _locations.AddAsync(new(_cycleId, "K1", "Iroda", "Leltárfelelős"))).Status);
        var renamed = await _locations.AddAsync(new(_cycleId, "K1", "Tanári", "Leltárfelelős"));
        Assert.Equal((ManualLocationAddStatus.ExistingNameMismatch, "Iroda"), (renamed.Status, renamed.DisplayName));
        // A blank name and a name holding the bell control character throw ArgumentException. An
        // unknown cycle id throws InvalidOperationException.
        await Assert.ThrowsAsync<ArgumentException>(() => _locations.AddAsync(new(_cycleId, "K2", " ", "Leltárfelelős")));
        await Assert.ThrowsAsync<ArgumentException>(() => _locations.AddAsync(new(_cycleId, "K2", "Tor\u0007na", "Leltárfelelős")));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _locations.AddAsync(new(Guid.NewGuid(), "K2", "Tornaterem", "Leltárfelelős")));
    }

    [Fact]
    public async Task An_unknown_barcode_is_linked_once_to_one_asset()
    {
        var created = await _links.LinkAsync(new(_cycleId, _unknown, _chair, "Leltárfelelős"));
        Assert.Equal((ManualBarcodeLinkStatus.Created, 1, "CREATED"), (created.Status, created.SyncChangeCount, created.ResultCode));
        // The stored normalized value is the raw scan value trimmed and upper-cased.
        Assert.Equal("ABC-123", _database.Scalar($"SELECT normalized_value FROM asset_identifiers WHERE id = '{created.AssetIdentifierId}'"));
        Assert.Equal(1L, _database.Scalar("SELECT COUNT(*) FROM sync_changes WHERE entity_type = 'AssetIdentifier'"));

        // Repeating the same link returns the existing identifier. Linking the value to the table
        // instead is a conflict, and a LocationMismatch discrepancy is not eligible for linking at
        // all.
        var again = await _links.LinkAsync(new(_cycleId, _unknown, _chair, "Leltárfelelős"));
        Assert.Equal((ManualBarcodeLinkStatus.AlreadyLinkedToSelectedAsset, created.AssetIdentifierId), (again.Status, again.AssetIdentifierId));
        Assert.Equal(ManualBarcodeLinkStatus.ConflictWithDifferentAsset, (await _links.LinkAsync(new(_cycleId, _unknown, _table, "Leltárfelelős"))).Status);
        Assert.Equal(ManualBarcodeLinkStatus.NotEligible, (await _links.LinkAsync(new(_cycleId, _mismatch, _table, "Leltárfelelős"))).Status);
    }

    [Fact]
    public async Task Asset_search_matches_pages_and_checks_its_query()
    {
        // "l-0101" finds the table, whose inventory number is L-0101, and the result carries its
        // location code and name.
        var found = await _links.SearchAssetsAsync(new(_cycleId, "l-0101"));
        Assert.Equal(("Asztal", "K1", "Iroda"), (found.Items.Single().DisplayName, found.Items.Single().LocationCode, found.Items.Single().LocationName));
        // An empty query matches both assets. Skipping one and taking one leaves the table, the
        // second asset in the service's order.
        var page = await _links.SearchAssetsAsync(new(_cycleId, "", Offset: 1, Take: 1));
        Assert.Equal((2, "Asztal"), (page.TotalCount, page.Items.Single().DisplayName));

        // A 201-character query is refused, and Take 0 is out of range.
        await Assert.ThrowsAsync<ArgumentException>(() => _links.SearchAssetsAsync(new(_cycleId, new string('x', 201))));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => _links.SearchAssetsAsync(new(_cycleId, "szék", Take: 0)));
    }
}
