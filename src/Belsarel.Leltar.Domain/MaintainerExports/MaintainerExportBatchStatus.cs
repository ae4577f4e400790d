/*
 * Export batch lifecycle: SqliteMaintainerReturnStore inserts Created, then sets Ready or Failed.
 */
namespace Belsarel.Leltar.Domain.MaintainerExports;

public enum MaintainerExportBatchStatus
{
    Created,
    Ready,
    Failed
}
