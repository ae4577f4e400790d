namespace Belsarel.Leltar.Domain.Imports;

/// <summary>
/// A validation or coercion outcome tied to a batch, and optionally to a
/// staged row and the target field being processed.
/// </summary>
public sealed class ImportValidationFinding
{
    public required Guid Id { get; init; }

    public required Guid ImportBatchId { get; init; }

    /// <summary>
    /// Null when the finding concerns the whole batch rather than one staged row.
    /// </summary>
    public Guid? ImportRowSnapshotId { get; init; }

    public required string Code { get; init; }

    public required ImportFindingSeverity Severity { get; init; }

    public string? TargetField { get; init; }

    public string? ColumnReference { get; init; }

    public required string Message { get; init; }

    /// <summary>
    /// One finding record can stand for several occurrences of the same outcome.
    /// </summary>
    public required int OccurrenceCount { get; init; }

    public required DateTimeOffset CreatedAt { get; init; }
}
