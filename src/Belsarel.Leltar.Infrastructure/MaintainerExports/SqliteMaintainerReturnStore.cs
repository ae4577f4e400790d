/*
 * Persists maintainer return data for a cycle in SQLite and tracks export batches. It reads the
 * cycle's import context and one enriched row per source asset, keeps per-asset notes as an
 * append-only revision history whose newest non-removed version is the active note, and keeps one
 * editable quantity per asset. CreateExportBatchAsync inserts a batch as Created;
 * CompleteExportBatchAsync then marks it Ready with its written rows, or FailExportBatchAsync
 * marks it Failed. Each method opens its own connection, and multi-statement writes run inside a
 * transaction.
 */
using System.Security.Cryptography;
using System.Text;
using Belsarel.Leltar.Application.MaintainerExports;
using Belsarel.Leltar.Domain.MaintainerExports;
using Belsarel.Leltar.Domain.Workflow;
using Microsoft.Data.Sqlite;

namespace Belsarel.Leltar.Infrastructure.MaintainerExports;

public sealed class SqliteMaintainerReturnStore(SqliteDatabase database) : IMaintainerReturnStore
{
    /// <summary>
    /// Shared by note reads and inserts; its order must match the positional reads in ReadNote and
    /// the parameter order in AddRevisionAsync.
    /// </summary>
    private const string NoteColumns = "id, cycle_id, asset_id, source_row_number, version, text, is_removed, text_hash_sha256, created_at, actor";

    public Task InitializeAsync(CancellationToken cancellationToken = default) => database.InitializeAsync(cancellationToken);

    public async Task<MaintainerExportCycleContext?> GetCycleContextAsync(Guid cycleId, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // Joins the cycle to its import batch and source file; when no row matches,
        // SingleOrDefault returns null.
        var contexts = await connection.ListAsync(
            "SELECT c.id, c.display_name, b.id, f.id, f.file_name, f.sha256, b.profile_id, b.profile_version, b.source_row_count, b.profile_definition_json " +
            "FROM cycles c JOIN import_batches b ON b.id = c.import_batch_id JOIN import_source_files f ON f.id = b.import_source_file_id WHERE c.id = $0",
            reader => new MaintainerExportCycleContext(reader.GetGuid(0), reader.GetString(1), reader.GetGuid(2), reader.GetGuid(3), reader.GetString(4),
                reader.GetString(5), reader.GetString(6), reader.GetInt32(7), reader.GetInt32(8)) { ImportProfileDefinitionJson = reader.TextOrNull(9)! },
            cancellationToken, cycleId);
        return contexts.SingleOrDefault();
    }

    public async Task<IReadOnlyList<MaintainerExportSourceRow>> ListSourceRowsAsync(Guid cycleId, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // One row per asset of the cycle's import batch in source row order, enriched by three
        // subqueries: its distinct current discrepancy types joined by ', ' in type order (empty
        // when none), the counted quantity of its latest QuantityCount observation (newest device
        // time, then newest receive time), and the area code and name of the location on its
        // newest LocationMismatch discrepancy, which alone produces the automatic location note.
        return await connection.ListAsync(
            "SELECT a.id, a.source_row_number, a.source_asset_number, a.source_sub_number, a.inventory_number, a.display_name, a.source_note_raw, " +
            "a.expected_quantity, a.unit_of_measure, " +
            "(SELECT group_concat(type, ', ') FROM (SELECT DISTINCT d.type FROM current_discrepancies d WHERE d.cycle_id = c.id AND d.asset_id = a.id ORDER BY d.type)), " +
            "(SELECT o.counted_quantity FROM observations o WHERE o.cycle_id = c.id AND o.asset_id = a.id AND o.type = $1 ORDER BY o.occurred_at_device DESC, o.received_at DESC LIMIT 1), " +
            "(SELECT l.source_area_code || ' ' || l.display_name FROM current_discrepancies d JOIN locations l ON l.id = d.location_id " +
            " WHERE d.cycle_id = c.id AND d.asset_id = a.id AND d.type = $2 ORDER BY d.created_at DESC LIMIT 1) " +
            "FROM cycles c JOIN assets a ON a.import_batch_id = c.import_batch_id WHERE c.id = $0 ORDER BY a.source_row_number",
            reader => new MaintainerExportSourceRow(reader.GetGuid(0), reader.GetInt32(1), reader.GetString(2), reader.GetString(3), reader.TextOrNull(4)!,
                reader.GetString(5), reader.TextOrNull(6)!, reader.TextOrNull(7)!, reader.TextOrNull(8)!, reader.TextOrNull(9) ?? string.Empty,
                reader.TextOrNull(10)!, reader.TextOrNull(11)!)
            {
                AutomaticLocationNote = reader.IsDBNull(11) ? null! : "Másik leltárkörzetben megtalálva: " + reader.GetString(11)
            },
            cancellationToken, cycleId, ObservationType.QuantityCount, WorkflowDiscrepancyType.LocationMismatch);
    }

    public async Task<IReadOnlyDictionary<Guid, MaintainerReturnNoteRevision>> ListActiveNotesAsync(Guid cycleId, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // Keeps, per asset, only the revision with the highest version and only if it is not a
        // removal; e.g. versions 1 (text) and 2 (removed) give no active note, and a later version
        // 3 with text makes version 3 active.
        var notes = await connection.ListAsync(
            $"SELECT {NoteColumns} FROM maintainer_return_note_revisions n WHERE n.cycle_id = $0 AND n.is_removed = 0 AND n.version = " +
            "(SELECT MAX(m.version) FROM maintainer_return_note_revisions m WHERE m.cycle_id = n.cycle_id AND m.asset_id = n.asset_id)",
            ReadNote, cancellationToken, cycleId);
        return notes.ToDictionary(note => note.AssetId);
    }

    public async Task<int> CountUnmappableDiscrepanciesAsync(Guid cycleId, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // Counts current discrepancies of the cycle with no asset id, so they cannot be matched to
        // a source row by asset.
        return Convert.ToInt32(await connection.ScalarAsync("SELECT COUNT(*) FROM current_discrepancies WHERE cycle_id = $0 AND asset_id IS NULL", cancellationToken, cycleId));
    }

    /// <summary>
    /// Saving and removing both append a new revision rather than updating one; removal stores
    /// empty text with the removed flag set.
    /// </summary>
    public Task<MaintainerReturnNoteRevision> SaveNoteAsync(Guid cycleId, Guid assetId, int sourceRowNumber, string text, DateTimeOffset createdAt, string actor, CancellationToken cancellationToken = default)
        => AddRevisionAsync(cycleId, assetId, sourceRowNumber, text, false, createdAt, actor, cancellationToken);

    public Task<MaintainerReturnNoteRevision> RemoveNoteAsync(Guid cycleId, Guid assetId, int sourceRowNumber, DateTimeOffset createdAt, string actor, CancellationToken cancellationToken = default)
        => AddRevisionAsync(cycleId, assetId, sourceRowNumber, string.Empty, true, createdAt, actor, cancellationToken);

    private async Task<MaintainerReturnNoteRevision> AddRevisionAsync(Guid cycleId, Guid assetId, int sourceRowNumber, string text, bool removed, DateTimeOffset createdAt, string actor, CancellationToken cancellationToken)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        await using var transaction = connection.BeginTransaction();
        // Next version is one above the asset's current highest in this cycle, so the first
        // revision gets 1; it is read inside the same transaction as the insert.
        var version = Convert.ToInt32(await connection.ScalarAsync(
            "SELECT COALESCE(MAX(version), 0) + 1 FROM maintainer_return_note_revisions WHERE cycle_id = $0 AND asset_id = $1", cancellationToken, cycleId, assetId));
        // Hash is the SHA-256 of the note's UTF-8 bytes in uppercase hex, so a removal revision
        // carries the hash of empty text.
        var revision = new MaintainerReturnNoteRevision(Guid.NewGuid(), cycleId, assetId, sourceRowNumber, version, text, removed,
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))), createdAt, actor);
        await connection.ExecuteAsync($"INSERT INTO maintainer_return_note_revisions ({NoteColumns}) VALUES ($0, $1, $2, $3, $4, $5, $6, $7, $8, $9)", cancellationToken,
            revision.Id, cycleId, assetId, sourceRowNumber, version, text, removed, revision.TextHashSha256, createdAt, actor);
        await transaction.CommitAsync(cancellationToken);
        return revision;
    }

    public async Task<IReadOnlyDictionary<Guid, string>> ListQuantitiesAsync(Guid cycleId, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // Assets without a saved quantity are simply absent from the returned dictionary.
        var quantities = await connection.ListAsync("SELECT asset_id, quantity FROM maintainer_return_quantities WHERE cycle_id = $0",
            reader => (AssetId: reader.GetGuid(0), Quantity: reader.GetString(1)), cancellationToken, cycleId);
        return quantities.ToDictionary(item => item.AssetId, item => item.Quantity);
    }

    public async Task SaveQuantityAsync(Guid cycleId, Guid assetId, int sourceRowNumber, string quantity, DateTimeOffset createdAt, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // Null clears the asset's saved quantity; any other value, including empty text, goes
        // through INSERT OR REPLACE, which overwrites a row colliding on the table's unique key.
        if (quantity is null)
            await connection.ExecuteAsync("DELETE FROM maintainer_return_quantities WHERE cycle_id = $0 AND asset_id = $1", cancellationToken, cycleId, assetId);
        else
            await connection.ExecuteAsync("INSERT OR REPLACE INTO maintainer_return_quantities (cycle_id, asset_id, source_row_number, quantity, created_at) VALUES ($0, $1, $2, $3, $4)",
                cancellationToken, cycleId, assetId, sourceRowNumber, quantity, createdAt);
    }

    public async Task<Guid> CreateExportBatchAsync(MaintainerExportCycleContext context, MaintainerExportProfile profile, string profileSha256, string outputFileName, DateTimeOffset createdAt, CancellationToken cancellationToken = default)
    {
        // Generated here and returned so the same batch can later be completed or failed.
        var batchId = Guid.NewGuid();
        await using var connection = await database.OpenAsync(cancellationToken);
        // Starts as Created with zero modified rows, recording the export profile with its hash
        // and the import source's hash.
        await connection.ExecuteAsync(
            "INSERT INTO maintainer_export_batches (id, cycle_id, import_source_file_id, export_profile_id, export_profile_version, export_profile_sha256, source_sha256, " +
            "output_file_name, created_at, modified_row_count, status) VALUES ($0, $1, $2, $3, $4, $5, $6, $7, $8, 0, $9)", cancellationToken,
            batchId, context.CycleId, context.ImportSourceFileId, profile.ProfileId, profile.Version, profileSha256, context.ImportSourceSha256, outputFileName, createdAt,
            MaintainerExportBatchStatus.Created);
        return batchId;
    }

    public async Task CompleteExportBatchAsync(Guid batchId, string outputSha256, string canonicalContentSha256, IReadOnlyList<WorkbookNoteWrite> writes, DateTimeOffset completedAt, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        await using var transaction = connection.BeginTransaction();
        // Marks the batch Ready with the write count as modified rows, then stores one row per
        // write; all of it commits together, so an exception before the commit leaves the batch
        // unchanged.
        await connection.ExecuteAsync(
            "UPDATE maintainer_export_batches SET status = $1, output_sha256 = $2, canonical_content_sha256 = $3, completed_at = $4, modified_row_count = $5 WHERE id = $0",
            cancellationToken, batchId, MaintainerExportBatchStatus.Ready, outputSha256, canonicalContentSha256, completedAt, writes.Count);
        foreach (var write in writes)
            await connection.ExecuteAsync(
                "INSERT INTO maintainer_export_writes (export_batch_id, asset_id, source_row_number, original_note, new_note, final_note, write_note, quantity) " +
                "VALUES ($0, $1, $2, $3, $4, $5, $6, $7)", cancellationToken,
                batchId, write.AssetId, write.SourceRowNumber, write.OriginalNote, write.NewNote, write.FinalNote, write.WriteNote, write.Quantity);
        await transaction.CommitAsync(cancellationToken);
    }

    public async Task FailExportBatchAsync(Guid batchId, string failureCode, DateTimeOffset failedAt, CancellationToken cancellationToken = default)
    {
        await using var connection = await database.OpenAsync(cancellationToken);
        // Stores the failure code and stamps completed_at with the failure time; no write rows are
        // recorded.
        await connection.ExecuteAsync("UPDATE maintainer_export_batches SET status = $1, failure_code = $2, completed_at = $3 WHERE id = $0",
            cancellationToken, batchId, MaintainerExportBatchStatus.Failed, failureCode, failedAt);
    }

    /// <summary>
    /// Reads columns positionally in NoteColumns order, e.g. column 6 is is_removed read as a
    /// boolean.
    /// </summary>
    private static MaintainerReturnNoteRevision ReadNote(SqliteDataReader reader) => new(
        reader.GetGuid(0), reader.GetGuid(1), reader.GetGuid(2), reader.GetInt32(3), reader.GetInt32(4), reader.GetString(5), reader.GetBoolean(6),
        reader.GetString(7), reader.GetDateTimeOffset(8), reader.GetString(9));
}
