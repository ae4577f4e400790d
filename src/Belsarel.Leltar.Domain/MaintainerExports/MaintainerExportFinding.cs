/*
 * An export finding that is blocking and has no source row number unless told otherwise.
 */
namespace Belsarel.Leltar.Domain.MaintainerExports;

public sealed record MaintainerExportFinding(
    string Code,
    string Message,
    int? SourceRowNumber = null,
    bool Blocking = true);
