using System.Globalization;
using Belsarel.Leltar.Infrastructure;
using Microsoft.Data.Sqlite;

namespace Belsarel.Leltar.Tests;

public sealed class TestDatabase : IDisposable
{
    public string ConnectionString { get; } = $"Data Source={Path.Combine(Path.GetTempPath(), $"leltar-test-{Guid.NewGuid():N}.db")}";

    public SqliteDatabase Database => new(ConnectionString);

    public async Task<TestDatabase> InitializeAsync()
    {
        await Database.InitializeAsync();
        return this;
    }

    public void Insert(string table, object row)
    {
        var values = row.GetType().GetProperties().ToDictionary(property => property.Name, property => property.GetValue(row));
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = $"INSERT INTO {table} ({string.Join(", ", values.Keys)}) VALUES ({string.Join(", ", values.Keys.Select(key => "$" + key))})";
        foreach (var (key, value) in values)
            command.Parameters.AddWithValue("$" + key, value switch
            {
                null => DBNull.Value,
                Guid guid => guid.ToString("D"),
                DateTimeOffset time => time.ToString("O", CultureInfo.InvariantCulture),
                Enum item => item.ToString(),
                _ => value
            });
        command.ExecuteNonQuery();
    }

    public object? Scalar(string sql)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        return command.ExecuteScalar();
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        File.Delete(ConnectionString["Data Source=".Length..]);
    }
}
