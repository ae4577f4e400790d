/*
 * Reads a page of sync changes for one cycle, positioned by afterCursor and sized by take.
 */
using Belsarel.Leltar.Domain.Sync;

namespace Belsarel.Leltar.Application.Sync;

public interface ISyncChangeStore
{
    Task<IReadOnlyList<SyncChange>> GetAfterAsync(
        Guid cycleId,
        long afterCursor,
        int take,
        CancellationToken cancellationToken = default);
}
