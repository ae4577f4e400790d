/*
 * Defines the enums used by import profiles and the immutable ImportProfile record, which ties a
 * worksheet layout to column mappings, decisions and validation rules. Members marked required
 * must be set in the object initializer. The collection properties default to empty lists, and
 * ImportEnabled defaults to false.
 */
namespace Belsarel.Leltar.Domain.ImportProfiles;

public enum ImportProfileStatus
{
    Draft = 0,
    Active = 1,
    Revoked = 2,
    Archived = 3
}

public enum ImportValueKind
{
    Text = 0,
    Decimal = 1,
    Date = 2
}

public enum MappingDecisionStatus
{
    Approved = 0,
    RequiresDecision = 1
}

public enum DuplicatePolicy
{
    Allow = 0,
    Warning = 1,
    Error = 2,
    Blocking = 3,
    RequiresReview = 4
}

public enum ImportValidationSeverity
{
    Info = 0,
    Warning = 1,
    Error = 2,
    Blocking = 3
}

/// <summary>
/// Versioned, domain-owned mapping between one or more workbook files and
/// the stable internal fields.
/// </summary>
public sealed record ImportProfile
{
    public required string ProfileId { get; init; }

    public required int Version { get; init; }

    public required string DisplayName { get; init; }

    public required string MaintainerScope { get; init; }

    public required ImportProfileStatus Status { get; init; }

    public bool ImportEnabled { get; init; }

    public required string WorksheetName { get; init; }

    public required int HeaderRowNumber { get; init; }

    public required int ExpectedColumnCount { get; init; }

    public List<string> RowDetectionColumns { get; init; } = [];

    public List<string> BusinessKeyColumns { get; init; } = [];

    /// <summary>
    /// Unless set, duplicate business keys are graded Blocking, the highest
    /// ImportValidationSeverity value.
    /// </summary>
    public ImportValidationSeverity BusinessKeyDuplicateSeverity { get; init; } =
        ImportValidationSeverity.Blocking;

    /// <summary>
    /// Record equality compares these list references, not their contents, so two profiles holding
    /// equal but separate lists are unequal.
    /// </summary>
    public required List<ImportColumnMapping> Mappings { get; init; }

    public required List<ImportProfileDecision> Decisions { get; init; }

    public List<ImportValidationRuleDefinition> ValidationRules { get; init; } = [];

    public string? ApprovalNote { get; init; }
}
