/*
 * Immutable records nesting a worksheet read: the sheet holds headers and rows, and each row holds
 * string-keyed values plus optional raw cells with raw, resolved, formula and cached values.
 */
using System.Collections.Generic;

namespace Belsarel.Leltar.Application.ImportProfiles;

public sealed record WorkbookRawCellSnapshot(
    string CellReference, string RawValue, string ResolvedValue,
    string DataType, uint? StyleIndex, string Formula, string CachedValue);

public sealed record WorkbookRowSnapshot(
    uint RowNumber, IReadOnlyDictionary<string, string> Values, int FormulaCellCount,
    IReadOnlyDictionary<string, WorkbookRawCellSnapshot> RawCells = null);

/// <summary>
/// Uses1904DateSystem and SourceFileSizeBytes default to false and 0 when callers omit them.
/// </summary>
public sealed record WorkbookSheetSnapshot(
    string SourceFileName, string Sha256Before, string Sha256After, bool SourceUnchanged,
    string WorksheetName, int HeaderRowNumber, IReadOnlyDictionary<string, string> Headers,
    IReadOnlyList<WorkbookRowSnapshot> Rows, int NonEmptyHeaderCount,
    int MappedRangeMergeCount, bool Uses1904DateSystem = false, long SourceFileSizeBytes = 0);
