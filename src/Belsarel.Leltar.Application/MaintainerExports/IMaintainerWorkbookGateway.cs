/*
 * Defines the workbook port for maintainer exports. It inspects a source workbook, exports it to a
 * target path with a list of note writes, and validates a target against the same source, profile
 * and writes. Export and validation both return WorkbookExportValidation.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Belsarel.Leltar.Domain.MaintainerExports;

namespace Belsarel.Leltar.Application.MaintainerExports;

public interface IMaintainerWorkbookGateway
{
    Task<WorkbookSourceInspection> InspectSourceAsync(
        string sourcePath,
        MaintainerExportProfile profile,
        CancellationToken cancellationToken = default);

    Task<WorkbookExportValidation> ExportAsync(
        string sourcePath,
        string targetPath,
        MaintainerExportProfile profile,
        IReadOnlyList<WorkbookNoteWrite> writes,
        CancellationToken cancellationToken = default);

    Task<WorkbookExportValidation> ValidateAsync(
        string sourcePath,
        string targetPath,
        MaintainerExportProfile profile,
        IReadOnlyList<WorkbookNoteWrite> writes,
        CancellationToken cancellationToken = default);
}
