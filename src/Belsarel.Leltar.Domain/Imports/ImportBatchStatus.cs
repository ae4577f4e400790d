/*
 * Lists the lifecycle states of an import batch, numbered explicitly from zero.
 */
namespace Belsarel.Leltar.Domain.Imports;

public enum ImportBatchStatus
{
    Created = 0,
    Analyzed = 1,
    ValidationFailed = 2,
    ReadyToCommit = 3,
    Committed = 4,
    Rejected = 5
}
