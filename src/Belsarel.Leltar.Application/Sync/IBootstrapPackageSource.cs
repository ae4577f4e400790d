/*
 * Declares the source that supplies a bootstrap package payload for a given mobile device ID.
 */
using System.Threading.Tasks;
using System;
using System.Threading;
using Belsarel.Leltar.Domain.Sync;

namespace Belsarel.Leltar.Application.Sync;

public interface IBootstrapPackageSource
{
    Task<BootstrapPackagePayload> GetPayloadAsync(Guid deviceId, CancellationToken cancellationToken = default);
}
