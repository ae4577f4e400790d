/*
 * Gives each instance its own SQLite file in the temp folder, with helpers to seed and query it.
 * Rows are inserted by reflecting over an anonymous object, so property names must match column
 * names. SeedCycle and AddDiscrepancy build on Insert to create the records several tests need.
 * Dispose clears connection pools before deleting the file.
 */
using Belsarel.Leltar.Infrastructure;
using Microsoft.Data.Sqlite;

namespace Belsarel.Leltar.Tests;

public sealed class TestDatabase : IDisposable
{
    public string ConnectionString { get; } = $"Data Source={Path.Combine(Path.GetTempPath(), $"leltar-test-{Guid.NewGuid():N}.db")}";

    /// <summary>
    /// Each access creates a new SqliteDatabase on the same connection string.
    /// </summary>
    public SqliteDatabase Database => new(ConnectionString);

    public Task InitializeAsync() => Database.InitializeAsync();

    /// <summary>
    /// Property names become column names and values are bound as $0, $1, … in the same order. For
    /// example, new { id, name } gives "INSERT INTO t (id, name) VALUES ($0, $1)". The table name
    /// is placed into the SQL text as given.
    /// </summary>
    public void Insert(string table, object row)
    {
        var properties = row.GetType().GetProperties();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = connection.Command(
            $"INSERT INTO {table} ({string.Join(", ", properties.Select(property => property.Name))}) VALUES ({string.Join(", ", properties.Select((_, index) => "$" + index))})",
            properties.Select(property => property.GetValue(row)).ToArray());
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Creates a source file with the given hash, a Committed import batch, the cycle, location K1
    /// "Iroda" and one asset per tuple, and returns the K1 id. Numbers come from 98 + row, so row 2
    /// gives source number "100" and inventory number "L-0100".
    /// </summary>
    public Guid SeedCycle(Guid cycleId, Guid institution, string sha256, string? profileJson, params (Guid Id, int Row, string Name, string? Note)[] assets)
    {
        var (fileId, batchId, locationId, now) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), DateTimeOffset.UtcNow);
        Insert("import_source_files", new { id = fileId, file_name = "leltar.xlsx", sha256, size_bytes = 1, observed_at = now });
        Insert("import_batches", new { id = batchId, institution_id = institution, import_source_file_id = fileId, status = "Committed", source_row_count = assets.Length, created_at = now,
            profile_id = "idea", profile_version = 1, profile_definition_json = profileJson });
        Insert("cycles", new { id = cycleId, institution_id = institution, import_batch_id = batchId, code = "2026", display_name = "Főleltár 2026", status = "Active", created_at = now });
        Insert("locations", new { id = locationId, institution_id = institution, source_area_code = "K1", display_name = "Iroda", display_name_raw = "Iroda", created_at = now });
        foreach (var (id, row, name, note) in assets)
            Insert("assets", new { id, institution_id = institution, current_location_id = locationId, source_asset_number = (98 + row).ToString(), source_sub_number = "0",
                inventory_number = $"L-{98 + row:0000}", display_name = name, display_name_raw = name, source_note_raw = note, source_row_number = row, import_batch_id = batchId,
                created_at = now, updated_at = now });
        return locationId;
    }

    public Guid AddDiscrepancy(Guid cycleId, Guid locationId, string type, Guid? assetId, Guid? observationId)
    {
        var (runId, id, now) = (Guid.NewGuid(), Guid.NewGuid(), DateTimeOffset.UtcNow);
        // Each discrepancy gets its own evaluation run, uses its type as stable_key, and the
        // discrepancy's id is returned.
        Insert("evaluation_runs", new { id = runId, cycle_id = cycleId, location_id = locationId, trigger_event_id = Guid.NewGuid(), created_at = now, input_sha256 = "", result_sha256 = "" });
        Insert("discrepancies", new { id, evaluation_run_id = runId, cycle_id = cycleId, location_id = locationId, type, asset_id = assetId, observation_id = observationId, stable_key = type, created_at = now });
        return id;
    }

    /// <summary>
    /// Opens a new connection per query and returns the first column of the first row. SQLite
    /// returns counts as long, hence 1L and 2L in the tests.
    /// </summary>
    public object? Scalar(string sql)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = connection.Command(sql);
        return command.ExecuteScalar();
    }

    public void Dispose()
    {
        // Pooled connections can keep the file open, so the pools are cleared before deleting it.
        SqliteConnection.ClearAllPools();
        // The file path is the connection string without its "Data Source=" prefix.
        File.Delete(ConnectionString["Data Source=".Length..]);
    }
}
