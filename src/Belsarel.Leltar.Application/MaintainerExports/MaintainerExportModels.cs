/*
 * Two immutable records carry data for maintainer exports: one holds a cycle's import-source
 * metadata, the other holds one asset's row of flags, suggestions and approval fields.
 */
using System;

namespace Belsarel.Leltar.Application.MaintainerExports;

public sealed record MaintainerExportCycleContext(
    Guid CycleId,
    string CycleName,
    Guid ImportBatchId,
    Guid ImportSourceFileId,
    string ImportSourceFileName,
    string ImportSourceSha256,
    string ImportProfileId,
    int ImportProfileVersion,
    int SourceRowCount)
{
    /// <summary>
    /// This is init-only and outside the positional parameters, so it stays null unless set in an
    /// object initializer, and it still counts in record equality.
    /// </summary>
    public string ImportProfileDefinitionJson { get; init; }
}

/// <summary>
/// All members are positional, so value equality compares every field.
/// </summary>
public sealed record FinalizationRow(
    Guid AssetId,
    int SourceRowNumber,
    string EvidenceHash,
    bool IsChecked,
    bool IsElsewhere,
    bool HasConflict,
    bool NeedsDecision,
    string EvidenceSummary,
    string SuggestedQuantity,
    string SuggestedNote,
    bool CanBulkApprove,
    bool IsApproved,
    int ApprovalCount,
    DateTimeOffset? ApprovedAt);
