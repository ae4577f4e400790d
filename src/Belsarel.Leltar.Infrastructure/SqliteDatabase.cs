/*
 * Opens SQLite connections from one connection string, runs an embedded schema script at startup,
 * and supplies the extension helpers the stores use to run SQL with positional parameters. Each
 * helper builds a new command whose parameters are named $0, $1 and so on in argument order.
 * Values are converted to the text or integer forms the tables hold, so writes and reads must
 * agree on them: GUIDs as hyphenated text, times as round-trip ISO text, enums as their names.
 */
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Belsarel.Leltar.Infrastructure;

public sealed class SqliteDatabase(string connectionString)
{
    public async Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken = default)
    {
        // Each call returns a new open connection, which the caller owns and must dispose.
        var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync(cancellationToken);
        return connection;
    }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // The resource name must match the manifest name of the embedded schema file exactly.
        await using var stream = typeof(SqliteDatabase).Assembly.GetManifestResourceStream("Belsarel.Leltar.Infrastructure.Schema.sql")!;
        var schema = await new StreamReader(stream).ReadToEndAsync(cancellationToken);
        await using var connection = await OpenAsync(cancellationToken);
        // The whole script goes in as one command text, so it can hold several statements.
        await connection.ExecuteAsync(schema, cancellationToken);
    }
}

internal static class Sql
{
    public static SqliteCommand Command(this SqliteConnection connection, string text, params object?[] values)
    {
        var command = connection.CreateCommand();
        command.CommandText = text;
        for (var index = 0; index < values.Length; index++)
            command.Parameters.AddWithValue("$" + index, Value(values[index]));
        return command;
    }

    public static Task<int> ExecuteAsync(this SqliteConnection connection, string text, CancellationToken cancellationToken, params object?[] values)
        => connection.Command(text, values).ExecuteNonQueryAsync(cancellationToken);

    public static async Task<object?> ScalarAsync(this SqliteConnection connection, string text, CancellationToken cancellationToken, params object?[] values)
    {
        var value = await connection.Command(text, values).ExecuteScalarAsync(cancellationToken);
        // SQL NULL comes back as DBNull, so it is mapped to null and callers can use plain null
        // checks.
        return value is DBNull ? null : value;
    }

    public static async Task<List<T>> ListAsync<T>(this SqliteConnection connection, string text, Func<SqliteDataReader, T> map, CancellationToken cancellationToken, params object?[] values)
    {
        await using var reader = await connection.Command(text, values).ExecuteReaderAsync(cancellationToken);
        var items = new List<T>();
        while (await reader.ReadAsync(cancellationToken)) items.Add(map(reader));
        return items;
    }

    public static Guid? GuidOrNull(this SqliteDataReader reader, int ordinal) => reader.IsDBNull(ordinal) ? null : reader.GetGuid(ordinal);

    public static DateTimeOffset? TimeOrNull(this SqliteDataReader reader, int ordinal) => reader.IsDBNull(ordinal) ? null : reader.GetDateTimeOffset(ordinal);

    public static string? TextOrNull(this SqliteDataReader reader, int ordinal) => reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);

    /// <summary>
    /// Reads an enum stored by name, matching how Value writes enums; a name the enum lacks makes
    /// Enum.Parse throw.
    /// </summary>
    public static T Enum<T>(this SqliteDataReader reader, int ordinal) where T : struct, System.Enum => System.Enum.Parse<T>(reader.GetString(ordinal));

    /// <summary>
    /// Example: the decimal 12.5 is stored as the text 12.5 whatever the current culture, true
    /// becomes 1, and a Guid becomes its hyphenated lower-case text.
    /// </summary>
    private static object Value(object? value) => value switch
    {
        null => DBNull.Value,
        Guid guid => guid.ToString("D"),
        DateTimeOffset time => time.ToString("O", CultureInfo.InvariantCulture),
        decimal number => number.ToString(CultureInfo.InvariantCulture),
        System.Enum item => item.ToString(),
        bool flag => flag ? 1 : 0,
        _ => value
    };
}
