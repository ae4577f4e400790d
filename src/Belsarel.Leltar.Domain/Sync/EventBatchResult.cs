/*
 * Groups the per-event acknowledgements returned for one batch into a read-only list.
 */
namespace Belsarel.Leltar.Domain.Sync;

public sealed record EventBatchResult(
    IReadOnlyList<EventAcknowledgement> Acknowledgements);
