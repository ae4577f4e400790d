using Belsarel.Leltar.Domain.Imports;
using Belsarel.Leltar.Domain.ImportProfiles;
using Belsarel.Leltar.Domain.Inventories;
using Belsarel.Leltar.Domain.Shared;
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
