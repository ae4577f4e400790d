/*
 * Defines the records an import profile is built from: one for each mapped column, one for each
 * validation rule and one for each recorded decision. All use init-only properties, required
 * members must be supplied at creation, and optional lists start empty.
 */
using Belsarel.Leltar.Domain.ImportProfiles;

namespace Belsarel.Leltar.Domain.ImportProfiles;

public sealed record ImportColumnMapping
{
    public required string TargetField { get; init; }

    public required string ColumnReference { get; init; }

    public required string ExpectedHeader { get; init; }

    public required ImportValueKind ValueKind { get; init; }

    public required bool Required { get; init; }

    /// <summary>
    /// ValueRequired and PreserveRawValue default to true when not set, independently of the
    /// mandatory Required flag.
    /// </summary>
    public bool ValueRequired { get; init; } = true;

    public bool PreserveRawValue { get; init; } = true;

    public required MappingDecisionStatus DecisionStatus { get; init; }

    public required DuplicatePolicy DuplicatePolicy { get; init; }

    public bool ContainsPersonalData { get; init; }

    public string? DecisionNote { get; init; }

    public List<string> EmptyValueMarkers { get; init; } = [];
}

public sealed record ImportValidationRuleDefinition
{
    public required string Code { get; init; }

    public required ImportValidationSeverity Severity { get; init; }

    public required List<string> TargetFields { get; init; }

    /// <summary>
    /// Rules are enabled unless explicitly set to false.
    /// </summary>
    public bool Enabled { get; init; } = true;

    public List<string> AllowedValues { get; init; } = [];
}

public sealed record ImportProfileDecision
{
    public required string Code { get; init; }

    public required MappingDecisionStatus Status { get; init; }

    public required string Note { get; init; }
}
