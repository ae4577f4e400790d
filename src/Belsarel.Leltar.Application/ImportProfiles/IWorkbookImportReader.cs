/*
 * Declares the reader contract that turns a workbook file and an import profile into a sheet
 * snapshot, plus a five-level severity enum for import-profile issues.
 */
using Belsarel.Leltar.Domain.Imports;
using Belsarel.Leltar.Domain.ImportProfiles;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.Leltar.Application.ImportProfiles;

public interface IWorkbookImportReader
{
    Task<WorkbookSheetSnapshot> ReadAsync(
        string workbookPath,
        ImportProfile profile,
        CancellationToken cancellationToken = default);
}

public enum ImportProfileIssueSeverity
{
    Info,
    Warning,
    Decision,
    Error,
    Blocking
}
