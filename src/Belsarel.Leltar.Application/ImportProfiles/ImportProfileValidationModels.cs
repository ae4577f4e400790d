/*
 * Immutable records that report how an import profile checked a source file: per-column counts,
 * mapping decisions and duplicate policies, plus the file's hashes before and after, worksheet
 * location, issues, and structural and approval flags.
 */
using Belsarel.Leltar.Domain.ImportProfiles;

namespace Belsarel.Leltar.Application.ImportProfiles;

public sealed record ImportColumnPreview(
    string TargetField,
    string ColumnReference,
    int NonEmptyCount,
    int BlankCount,
    int InvalidValueCount,
    int DistinctNonEmptyCount,
    int DuplicateGroupCount,
    MappingDecisionStatus DecisionStatus,
    DuplicatePolicy DuplicatePolicy,
    bool ContainsPersonalData);

/// <summary>
/// SourceUnchanged is stored as its own value beside the two hashes; this record does not derive it
/// from them.
/// </summary>
public sealed record ImportProfileValidationResult(
    string ProfileId,
    int ProfileVersion,
    ImportProfileStatus ProfileStatus,
    string SourceFileName,
    string SourceSha256Before,
    string SourceSha256After,
    bool SourceUnchanged,
    string WorksheetName,
    int HeaderRowNumber,
    int DataRowCount,
    bool IsStructurallyValid,
    bool IsApprovedForImport,
    IReadOnlyList<ImportProfileIssue> Issues,
    IReadOnlyList<ImportColumnPreview> Columns);
