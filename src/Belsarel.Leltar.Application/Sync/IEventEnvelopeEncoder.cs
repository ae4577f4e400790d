/*
 * Declares an encoder that turns a mobile event envelope into bytes.
 */
using Belsarel.Leltar.Domain.Sync;

namespace Belsarel.Leltar.Application.Sync;

public interface IEventEnvelopeEncoder
{
    byte[] Encode(MobileEventEnvelope envelope);
}
