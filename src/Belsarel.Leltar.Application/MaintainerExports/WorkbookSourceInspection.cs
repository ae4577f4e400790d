/*
 * Immutable snapshot of a workbook inspection: hash, last write time, row and note counts, rows
 * keyed by integer, findings and duration.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Security.Cryptography;
using Belsarel.Leltar.Domain.MaintainerExports;

namespace Belsarel.Leltar.Application.MaintainerExports;

public sealed record WorkbookSourceInspection(
    string SourceSha256,
    DateTimeOffset LastWriteTimeUtc,
    int SourceRowCount,
    int ExistingNoteCount,
    IReadOnlyDictionary<int, WorkbookSourceRow> Rows,
    IReadOnlyList<MaintainerExportFinding> Findings,
    TimeSpan Duration);
