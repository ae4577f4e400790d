/*
 * Pairs an authentication status with an optional device, null by default.
 */
using Belsarel.Leltar.Domain.Sync;

namespace Belsarel.Leltar.Application.Sync;

public sealed record DeviceAuthenticationResult(DeviceAuthenticationStatus Status, MobileDevice? Device = null);
