/*
 * Two immutable positional records hold a batch's outcome: a short result after committing, and a
 * wider set of source, profile and counter values for a report.
 */
using System.Text.Json;
using Belsarel.Leltar.Domain.Imports;

namespace Belsarel.Leltar.Application.Imports;

public sealed record CommitImportResult(
	Guid BatchId,
	ImportBatchStatus Status,
	bool AlreadyCommitted,
	int StagedRowCount,
	int CommittedAssetCount);

/// <summary>
/// Besides the counters, the source file name, SHA-256 text and profile id and version let a report
/// identify what was imported and how.
/// </summary>
public sealed record ImportReportData(
	Guid BatchId,
	string SourceFileName,
	string SourceSha256,
	string ProfileId,
	int ProfileVersion,
	ImportBatchStatus Status,
	int SourceRowCount,
	int StagedRowCount,
	int CommittedAssetCount,
	int InfoCount,
	int WarningCount,
	int ErrorCount,
	int BlockingCount,
	int DuplicateInventoryNumberGroupCount,
	int DuplicateInventoryNumberAffectedRows,
	int LostRowCount,
	int AutomaticallyMergedRowCount,
	int AssetIdentifierCount,
	int AssetAssignmentCount,
	int AuditEntryCount);
