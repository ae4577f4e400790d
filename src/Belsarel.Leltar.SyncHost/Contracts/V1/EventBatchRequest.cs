using Belsarel.Leltar.Infrastructure.Sync;
using Belsarel.Leltar.SyncHost.Contracts;

namespace Belsarel.Leltar.SyncHost.Contracts.V1;

/// <summary>
/// Egy feltöltési köteg (upload batch) kérése (API spec 13.4).
/// Body: <c>{ events: EventEnvelope[] }</c>.
/// </summary>
public sealed record EventBatchRequest(IReadOnlyList<EventEnvelopeRequest> Events);
