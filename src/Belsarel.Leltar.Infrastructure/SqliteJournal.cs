/*
 * Records one entity change twice on the caller's connection. It writes a sync change row whose
 * payload is the JSON bytes with their upper-case hex SHA-256 digest, and an audit entry that
 * holds the same JSON as text.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Belsarel.Leltar.Domain.Sync;
using Microsoft.Data.Sqlite;

namespace Belsarel.Leltar.Infrastructure;

internal static class SqliteJournal
{
    public static async Task RecordAsync<T>(this SqliteConnection connection, Guid cycleId, string entityType, Guid entityId, T payload, string eventType, string actor, DateTimeOffset occurredAt, CancellationToken cancellationToken)
    {
        // Serialising once means the sync payload, its hash and the audit text all describe the
        // same bytes.
        var bytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        await connection.ExecuteAsync(
            "INSERT INTO sync_changes (cycle_id, entity_type, entity_id, change_type, occurred_at, payload_version, payload_bytes, payload_hash_sha256) VALUES ($0, $1, $2, $3, $4, 1, $5, $6)",
            cancellationToken, cycleId, entityType, entityId, SyncChangeType.Upsert, occurredAt, bytes, Convert.ToHexString(SHA256.HashData(bytes)));
        await connection.ExecuteAsync(
            "INSERT INTO audit_entries (id, occurred_at, event_type, entity_type, entity_id, actor, payload_json) VALUES ($0, $1, $2, $3, $4, $5, $6)",
            cancellationToken, Guid.NewGuid(), occurredAt, eventType, entityType, entityId.ToString("D"), actor, System.Text.Encoding.UTF8.GetString(bytes));
    }
}
