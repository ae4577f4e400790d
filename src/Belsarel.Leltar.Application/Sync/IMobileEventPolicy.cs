/*
 * Declares a policy that checks a mobile event envelope and returns a validation result.
 */
using Belsarel.Leltar.Domain.Sync;

namespace Belsarel.Leltar.Application.Sync;

public interface IMobileEventPolicy
{
    EventValidationResult Validate(MobileEventEnvelope envelope);
}
