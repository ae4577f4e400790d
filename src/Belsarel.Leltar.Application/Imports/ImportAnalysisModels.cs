/*
 * Bundles one batch's analysis: institution, profile, worksheet, source-file details, staged rows,
 * finding drafts and final status.
 */
using System.Collections.Generic;
using Belsarel.Leltar.Domain.Imports;

namespace Belsarel.Leltar.Application.Imports;

/// <summary>
/// Record equality compares Rows and Findings by list reference, not by their elements.
/// </summary>
public sealed record ImportAnalysisData(
    Guid BatchId,
    Guid InstitutionId,
    string InstitutionName,
    string ProfileId,
    int ProfileVersion,
    string ProfileStatus,
    string ProfileDefinitionJson,
    string WorksheetName,
    int HeaderRowNumber,
    string SourceFileName,
    string SourceSha256,
    long SourceFileSizeBytes,
    DateTimeOffset AnalyzedAt,
    IReadOnlyList<ImportStagedRow> Rows,
    IReadOnlyList<ImportFindingDraft> Findings,
    ImportBatchStatus FinalStatus);
