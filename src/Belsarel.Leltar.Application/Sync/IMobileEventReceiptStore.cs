/*
 * Declares a store that adds a mobile event receipt candidate or gets an existing one, given the
 * candidate's envelope.
 */
using System.Threading;
using System.Threading.Tasks;
using Belsarel.Leltar.Domain.Sync;

namespace Belsarel.Leltar.Application.Sync;

public interface IMobileEventReceiptStore
{
    Task<ReceiptAddResult> AddOrGetAsync(
        MobileEventReceipt candidate,
        MobileEventEnvelope envelope,
        CancellationToken cancellationToken = default);
}
