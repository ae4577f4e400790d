/*
 * Persists pairing sessions, mobile devices, their bootstrap assignments and received event
 * receipts in SQLite, and implements all three sync store interfaces on one class. Every method
 * opens its own connection from the shared database and disposes it on return. Pairing completion
 * is the one write with several statements: inside a single transaction it reads the session,
 * creates or replaces the device, marks the session consumed and records any assignment. Rows are
 * mapped back through ReadSession and ReadDevice, whose ordinals follow the column-list constants.
 */
using System.Text.Json;
using Belsarel.Leltar.Application.Sync;
using Belsarel.Leltar.Domain.Sync;
using Microsoft.Data.Sqlite;

namespace Belsarel.Leltar.Infrastructure.Sync;

public sealed class SqliteSyncStore(SqliteDatabase database) : IPairingSessionStore, IMobileDeviceStore, IMobileEventReceiptStore
{
    /// <summary>
    /// Column order here fixes both the INSERT parameter positions and the ordinals ReadDevice
    /// reads, so change them together.
    /// </summary>
    private const string DeviceColumns = "id, device_installation_id, display_name, platform, manufacturer, model, os_version, app_version, protocol_version, status, paired_at, last_seen_at, revoked_at, credential_hash, created_at";
    /// <summary>
    /// ReadSession depends on this order. The configuration columns are appended after it and read
    /// at ordinals 7 to 9 during completion.
    /// </summary>
    private const string SessionColumns = "id, server_id, token_hash, created_at, expires_at, consumed_at, status";
    private const string ReceiptColumns = "event_id, device_id, cycle_id, event_type, envelope_hash, received_at, processing_status, result_code, first_request_id";

    /// <summary>
    /// A session created without configuration stores null cycle, operator and location columns, so
    /// completing it adds no assignment.
    /// </summary>
    public Task AddAsync(PairingSession session, CancellationToken cancellationToken = default) => AddSessionAsync(session, null, cancellationToken);

    public Task AddAsync(PairingSession session, PairingConfiguration configuration, CancellationToken cancellationToken = default)
        => AddSessionAsync(session, configuration, cancellationToken);

    private async Task AddSessionAsync(PairingSession session, PairingConfiguration? configuration, CancellationToken cancellationToken)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // Location ids are stored as JSON array text. Completion reads this text back and writes
        // one location row per id.
        await connection.ExecuteAsync(
            $"INSERT INTO pairing_sessions ({SessionColumns}, cycle_id, operator_id, location_ids_json) VALUES ($0, $1, $2, $3, $4, $5, $6, $7, $8, $9)",
            cancellationToken, session.Id, session.ServerId, session.TokenHash, session.CreatedAt, session.ExpiresAt, session.ConsumedAt, session.Status,
            configuration?.CycleId, configuration?.OperatorId, configuration is null ? null : JsonSerializer.Serialize(configuration.LocationIds));
    }

    async Task<PairingSession?> IPairingSessionStore.GetAsync(Guid sessionId, CancellationToken cancellationToken)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        var sessions = await connection.ListAsync($"SELECT {SessionColumns} FROM pairing_sessions WHERE id = $0", ReadSession, cancellationToken, sessionId);
        // Returns null when no session has this id.
        return sessions.SingleOrDefault();
    }

    public async Task<PairingCompletionResult> CompleteAsync(
        Guid sessionId, DateTimeOffset consumedAt, Guid installationId, Func<MobileDevice, MobileDevice> createDevice, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // The transaction covers the session check and every write. A failure before commit leaves
        // the session pending, with no device or assignment written, because disposing an
        // uncommitted transaction rolls it back.
        await using var transaction = connection.BeginTransaction();
        var rows = await connection.ListAsync(
            $"SELECT {SessionColumns}, cycle_id, operator_id, location_ids_json FROM pairing_sessions WHERE id = $0",
            reader => (Session: ReadSession(reader), CycleId: reader.GuidOrNull(7), OperatorId: reader.GuidOrNull(8), Locations: reader.TextOrNull(9)),
            cancellationToken, sessionId);
        if (rows.Count == 0) return PairingCompletionResult.NotFound;
        var (session, cycleId, operatorId, locations) = rows[0];
        // The checks run in this order, so a consumed session reports AlreadyConsumed even if its
        // expiry has also passed.
        if (session.Status == PairingSessionStatus.Consumed) return PairingCompletionResult.AlreadyConsumed;
        // Expiry is inclusive: a consumedAt equal to ExpiresAt counts as expired.
        if (session.Status == PairingSessionStatus.Expired || consumedAt >= session.ExpiresAt) return PairingCompletionResult.Expired;

        // Looks up any existing device with this installation id so createDevice can derive the
        // new record from it; for a first pairing no row matches and previous is null.
        var previous = (await connection.ListAsync($"SELECT {DeviceColumns} FROM mobile_devices WHERE device_installation_id = $0", ReadDevice, cancellationToken, installationId)).SingleOrDefault();
        var device = createDevice(previous!);
        // INSERT OR REPLACE replaces any existing row that conflicts on a key or unique
        // constraint, so writing the device does not fail on such a conflict.
        await connection.ExecuteAsync(
            $"INSERT OR REPLACE INTO mobile_devices ({DeviceColumns}) VALUES ($0, $1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14)",
            cancellationToken, device.Id, device.DeviceInstallationId, device.DisplayName, device.Platform, device.Manufacturer, device.Model, device.OsVersion,
            device.AppVersion, device.ProtocolVersion, device.Status, device.PairedAt, device.LastSeenAt, device.RevokedAt, device.CredentialHash, device.CreatedAt);
        await connection.ExecuteAsync("UPDATE pairing_sessions SET status = $1, consumed_at = $2 WHERE id = $0", cancellationToken, sessionId, PairingSessionStatus.Consumed, consumedAt);
        // An assignment is created only for a session stored with a cycle id. Its location rows
        // share the newly generated assignment id.
        if (cycleId is not null)
        {
            var assignmentId = Guid.NewGuid();
            await connection.ExecuteAsync("INSERT INTO bootstrap_assignments (id, device_id, cycle_id, operator_id, assigned_at, status) VALUES ($0, $1, $2, $3, $4, $5)",
                cancellationToken, assignmentId, device.Id, cycleId, operatorId, consumedAt, DeviceAssignmentStatus.Active);
            foreach (var locationId in JsonSerializer.Deserialize<Guid[]>(locations!)!)
                await connection.ExecuteAsync("INSERT INTO bootstrap_assignment_locations (assignment_id, location_id) VALUES ($0, $1)", cancellationToken, assignmentId, locationId);
        }
        await transaction.CommitAsync(cancellationToken);
        return PairingCompletionResult.Completed;
    }

    public async Task MarkExpiredAsync(Guid sessionId, DateTimeOffset expiredAt, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // The status guard means only a pending session becomes expired. Consumed or already
        // expired sessions are left as they are, and an unknown id changes nothing.
        await connection.ExecuteAsync("UPDATE pairing_sessions SET status = $1 WHERE id = $0 AND status = $2", cancellationToken, sessionId, PairingSessionStatus.Expired, PairingSessionStatus.Pending);
    }

    async Task<MobileDevice?> IMobileDeviceStore.GetAsync(Guid deviceId, CancellationToken cancellationToken)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        return (await connection.ListAsync($"SELECT {DeviceColumns} FROM mobile_devices WHERE id = $0", ReadDevice, cancellationToken, deviceId)).SingleOrDefault();
    }

    public async Task UpdateLastSeenAsync(Guid deviceId, DateTimeOffset lastSeenAt, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        await connection.ExecuteAsync("UPDATE mobile_devices SET last_seen_at = $1 WHERE id = $0", cancellationToken, deviceId, lastSeenAt);
    }

    public async Task<bool> RevokeAsync(Guid deviceId, DateTimeOffset revokedAt, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // Returns true only when an active device was switched to revoked; an unknown or already
        // revoked device affects no rows and yields false.
        return await connection.ExecuteAsync("UPDATE mobile_devices SET status = $1, revoked_at = $2 WHERE id = $0 AND status = $3",
            cancellationToken, deviceId, MobileDeviceStatus.Revoked, revokedAt, MobileDeviceStatus.Active) > 0;
    }

    public async Task<ReceiptAddResult> AddOrGetAsync(MobileEventReceipt candidate, MobileEventEnvelope envelope, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // With ON CONFLICT DO NOTHING, a duplicate event id affects zero rows instead of throwing,
        // and that zero count is how a resend is detected. A null payload is stored as an empty
        // byte array.
        var added = await connection.ExecuteAsync(
            $"INSERT INTO mobile_event_receipts ({ReceiptColumns}, protocol_version, event_schema_version, operator_id, occurred_at_device, payload_bytes) " +
            "VALUES ($0, $1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13) ON CONFLICT (event_id) DO NOTHING",
            cancellationToken, candidate.EventId, candidate.DeviceId, candidate.CycleId, candidate.EventType, candidate.EnvelopeHash, candidate.ReceivedAt,
            candidate.ProcessingStatus, candidate.ResultCode, candidate.FirstRequestId, envelope.ProtocolVersion, envelope.EventSchemaVersion,
            envelope.OperatorId, envelope.OccurredAtDevice, envelope.PayloadBytes ?? []) > 0;
        // A fresh insert returns the candidate itself. A duplicate returns the receipt stored by
        // the first delivery, so the caller sees its original status, result code and request id.
        if (added) return new(true, candidate);
        var stored = await connection.ListAsync($"SELECT {ReceiptColumns} FROM mobile_event_receipts WHERE event_id = $0", reader => new MobileEventReceipt(
            reader.GetGuid(0), reader.GetGuid(1), reader.GetGuid(2), reader.Enum<MobileEventType>(3), (byte[])reader[4], reader.GetDateTimeOffset(5),
            reader.Enum<MobileEventProcessingStatus>(6), reader.TextOrNull(7), reader.TextOrNull(8)), cancellationToken, candidate.EventId);
        return new(false, stored[0]);
    }

    public async Task<IReadOnlyList<BootstrapAssignment>> ListAssignmentsAsync(Guid deviceId, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // group_concat joins the assignment's location ids into one comma-separated text, or NULL
        // when there are none; the mapper splits that text back, so an assignment without
        // locations gets an empty array. Rows come out in order of assignment time.
        return await connection.ListAsync(
            "SELECT a.id, a.device_id, a.cycle_id, a.operator_id, a.assigned_at, a.status, " +
            "(SELECT group_concat(location_id) FROM bootstrap_assignment_locations l WHERE l.assignment_id = a.id) " +
            "FROM bootstrap_assignments a WHERE a.device_id = $0 ORDER BY a.assigned_at",
            reader => new BootstrapAssignment(reader.GetGuid(0), reader.GetGuid(1), reader.GetGuid(2), reader.GetGuid(3), reader.GetDateTimeOffset(4),
                reader.Enum<DeviceAssignmentStatus>(5), (reader.TextOrNull(6) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToArray()),
            cancellationToken, deviceId);
    }

    /// <summary>
    /// Ordinals 0 to 6 follow SessionColumns; the consumed time at ordinal 5 may be NULL.
    /// </summary>
    private static PairingSession ReadSession(SqliteDataReader reader) => new(
        reader.GetGuid(0), reader.GetGuid(1), (byte[])reader[2], reader.GetDateTimeOffset(3), reader.GetDateTimeOffset(4), reader.TimeOrNull(5),
        reader.Enum<PairingSessionStatus>(6));

    /// <summary>
    /// Ordinals follow DeviceColumns; the last-seen and revoked times at 11 and 12 may be NULL.
    /// </summary>
    private static MobileDevice ReadDevice(SqliteDataReader reader) => new(
        reader.GetGuid(0), reader.GetGuid(1), reader.GetString(2), reader.GetString(3), reader.GetString(4), reader.GetString(5), reader.GetString(6),
        reader.GetString(7), reader.GetInt32(8), reader.Enum<MobileDeviceStatus>(9), reader.GetDateTimeOffset(10), reader.TimeOrNull(11), reader.TimeOrNull(12),
        (byte[])reader[13], reader.GetDateTimeOffset(14));
}
