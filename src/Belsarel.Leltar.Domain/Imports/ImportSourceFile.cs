namespace Belsarel.Leltar.Domain.Imports;

/// <summary>
/// An immutable spreadsheet observation identified by SHA-256. The same file
/// may back more than one independent batch, so this row carries no batch
/// identity.
/// </summary>
public sealed class ImportSourceFile
{
    public required Guid Id { get; init; }

    public required string FileName { get; init; }

    /// <summary>
    /// Identifies the observed content; batches reference this row by Id, so it never points back
    /// to them.
    /// </summary>
    public required string Sha256 { get; init; }

    public required long SizeBytes { get; init; }

    public required DateTimeOffset ObservedAt { get; init; }
}
