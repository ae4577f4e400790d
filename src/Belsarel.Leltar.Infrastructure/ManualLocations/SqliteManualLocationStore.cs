/*
 * Adds a location to a cycle by area code within the cycle's institution, reusing an existing
 * location when its name matches or creating one otherwise, links it to every active bootstrap
 * assignment of the cycle, records an audit entry and then commits.
 */
using Belsarel.Leltar.Application.ManualLocations;
using Belsarel.Leltar.Domain.Sync;
using Belsarel.Leltar.Domain.Workflow;

namespace Belsarel.Leltar.Infrastructure.ManualLocations;

public sealed class SqliteManualLocationStore(SqliteDatabase database) : IManualLocationStore
{
    public async Task<ManualLocationAddResult> AddAsync(AddManualLocationCommand command, DateTimeOffset createdAt, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        await using var transaction = connection.BeginTransaction();
        // Throws when the cycle lookup yields null, before anything is written.
        var institutionId = await connection.ScalarAsync("SELECT institution_id FROM cycles WHERE id = $0", cancellationToken, command.CycleId)
            ?? throw new InvalidOperationException("A leltározás nem található.");
        // Finds the code within the institution and whether that location is already in this
        // cycle; no match leaves a default tuple with an empty id.
        var existing = (await connection.ListAsync(
            "SELECT l.id, l.display_name, EXISTS (SELECT 1 FROM cycle_locations c WHERE c.cycle_id = $2 AND c.location_id = l.id) " +
            "FROM locations l WHERE l.institution_id = $0 AND l.source_area_code = $1",
            reader => (Id: reader.GetGuid(0), Name: reader.GetString(1), InCycle: reader.GetBoolean(2)), cancellationToken, institutionId, command.Code, command.CycleId)).FirstOrDefault();
        // The name check runs first, so a same-code location with another name reports a mismatch
        // even when it is already in the cycle.
        if (existing.Id != Guid.Empty && existing.Name != command.DisplayName)
            return new(ManualLocationAddStatus.ExistingNameMismatch, existing.Id, command.Code, existing.Name, 0);
        if (existing.InCycle)
            return new(ManualLocationAddStatus.AlreadyInCycle, existing.Id, command.Code, existing.Name, 0);

        var locationId = existing.Id == Guid.Empty ? Guid.NewGuid() : existing.Id;
        if (existing.Id == Guid.Empty)
            await connection.ExecuteAsync("INSERT INTO locations (id, institution_id, source_area_code, display_name, display_name_raw, created_at) VALUES ($0, $1, $2, $3, $3, $4)",
                cancellationToken, locationId, institutionId, command.Code, command.DisplayName, createdAt);
        await connection.ExecuteAsync("INSERT INTO cycle_locations (cycle_id, location_id, status) VALUES ($0, $1, $2)", cancellationToken, command.CycleId, locationId, CycleLocationStatus.NotStarted);
        // Links the location to each active assignment of the cycle; the affected row count is the
        // assigned count, and any count above zero marks the recorded location as assigned.
        var assigned = await connection.ExecuteAsync(
            "INSERT INTO bootstrap_assignment_locations (assignment_id, location_id) SELECT id, $1 FROM bootstrap_assignments WHERE cycle_id = $0 AND status = $2",
            cancellationToken, command.CycleId, locationId, DeviceAssignmentStatus.Active);
        await connection.RecordAsync(command.CycleId, "Location", locationId, new BootstrapLocation(locationId, command.Code, command.DisplayName, assigned > 0),
            "ManualLocationAdded", command.Actor, createdAt, cancellationToken);
        await transaction.CommitAsync(cancellationToken);
        return new(ManualLocationAddStatus.Created, locationId, command.Code, command.DisplayName, assigned);
    }
}
