/*
 * Holds the outcome of one maintainer export as a sealed, immutable record that compares by value.
 */
using Belsarel.Leltar.Domain.MaintainerExports;

namespace Belsarel.Leltar.Application.MaintainerExports;

/// <summary>
/// Positional parameters become init-only properties, so a changed copy needs a with-expression.
/// </summary>
public sealed record MaintainerExportResult(
    Guid ExportBatchId,
    string TargetPath,
    string OutputSha256,
    string CanonicalContentSha256,
    int ModifiedRowCount,
    WorkbookExportValidation Validation);
