/*
 * Request body that exchanges a one-time pairing token, for a given session, for a device
 * registration.
 */
using Belsarel.Leltar.Domain.Sync;

namespace Belsarel.Leltar.SyncHost.Contracts.V1;

public sealed record PairingExchangeRequest(Guid PairingSessionId, string OneTimePairingToken, MobileDeviceRegistration Registration);
