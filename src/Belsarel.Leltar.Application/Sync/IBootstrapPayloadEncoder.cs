/*
 * Declares an encoder that turns a bootstrap package payload into bytes.
 */
using Belsarel.Leltar.Domain.Sync;

namespace Belsarel.Leltar.Application.Sync;

public interface IBootstrapPayloadEncoder
{
    byte[] Encode(BootstrapPackagePayload payload);
}
