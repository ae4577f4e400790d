/*
 * Lists the outcomes of a pairing exchange: one success value or a specific failure reason.
 */
namespace Belsarel.Leltar.Application.Sync;

public enum PairingExchangeStatus
{
    Succeeded,
    TokenInvalid,
    TokenExpired,
    TokenUsed,
    ProtocolUnsupported,
    RegistrationInvalid
}
