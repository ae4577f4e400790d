/*
 * Pairs a mobile device with this server in two steps. CreateAsync draws a 32-byte random token,
 * stores only its hash in a pending session that expires five minutes later, and returns the plain
 * token once. ExchangeAsync checks the presented token and the device's registration against that
 * session, then asks the store to complete it. It passes a callback that builds the device record
 * and a fresh credential, and only the credential's hash goes into the record. The plain
 * credential reaches the caller only when completion succeeds.
 */
using Belsarel.Leltar.Domain.Sync;
using System.Text;

namespace Belsarel.Leltar.Application.Sync;

public sealed record CreatePairingSessionResult(PairingSession Session, string OneTimePairingToken);
public sealed record PairingExchangeResult(
    PairingExchangeStatus Status,
    MobileDevice? Device = null,
    string? DeviceCredential = null);

public sealed class PairingService
{
    private const int SecretByteCount = 32;
    public static readonly TimeSpan PairingTimeToLive =
        TimeSpan.FromMinutes(5);

    private readonly Guid serverId;
    private readonly IPairingSessionStore pairingSessions;
    private readonly ISyncClock clock;
    private readonly ISecureRandom random;
    private readonly ISyncHashProvider hashes;
    private readonly ISyncIdGenerator ids;

    public PairingService(
        Guid serverId,
        IPairingSessionStore pairingSessions,
        ISyncClock clock,
        ISecureRandom random,
        ISyncHashProvider hashes,
        ISyncIdGenerator ids)
    {
        // Every session is stamped with this server id, and ExchangeAsync treats a session from
        // another server as an invalid token.
        if (serverId == Guid.Empty) throw new ArgumentException("A server identifier is required.", nameof(serverId));
        this.serverId = serverId;
        this.pairingSessions = pairingSessions;
        this.clock = clock;
        this.random = random;
        this.hashes = hashes;
        this.ids = ids;
    }

    public async Task<CreatePairingSessionResult> CreateAsync(CancellationToken cancellationToken = default)
    {
        return await CreateAsyncCore(null, cancellationToken).ConfigureAwait(false);
    }

    public async Task<CreatePairingSessionResult> CreateAsync(
        PairingConfiguration configuration,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        if (configuration.CycleId == Guid.Empty || configuration.OperatorId == Guid.Empty)
        {
            throw new ArgumentException("A pairing cycle and operator are required.", nameof(configuration));
        }
        ArgumentNullException.ThrowIfNull(configuration.LocationIds);
        // Duplicate location ids are dropped first, so [A, A, B] is stored as [A, B]; an empty
        // list or any empty Guid is refused.
        var locationIds = configuration.LocationIds.Distinct().ToArray();
        if (locationIds.Length == 0 || locationIds.Any(locationId => locationId == Guid.Empty))
        {
            throw new ArgumentException(
                "At least one valid pairing location is required.",
                nameof(configuration));
        }
        return await CreateAsyncCore(configuration with { LocationIds = locationIds }, cancellationToken)
            .ConfigureAwait(false);
    }

    private async Task<CreatePairingSessionResult> CreateAsyncCore(
        PairingConfiguration? configuration,
        CancellationToken cancellationToken)
    {
        var now = clock.UtcNow;
        // Only the token's hash is persisted; the plain token exists only in the returned result.
        var token = SecretEncoding.ToBase64Url(random.GetBytes(SecretByteCount));
        var tokenHash = hashes.ComputeHash(Encoding.UTF8.GetBytes(token));
        var session = new PairingSession(
            ids.NewId(), serverId, tokenHash, now, now.Add(PairingTimeToLive),
            null, PairingSessionStatus.Pending);
        if (configuration is null)
            await pairingSessions.AddAsync(session, cancellationToken).ConfigureAwait(false);
        else
            await pairingSessions.AddAsync(session, configuration, cancellationToken).ConfigureAwait(false);
        return new CreatePairingSessionResult(session, token);
    }

    public async Task<PairingExchangeResult> ExchangeAsync(
        Guid pairingSessionId,
        string oneTimePairingToken,
        MobileDeviceRegistration registration,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(oneTimePairingToken);
        ArgumentNullException.ThrowIfNull(registration);
        // 43 matches 32 bytes written as unpadded base64url, so other lengths fail before any
        // store lookup or hashing.
        if (oneTimePairingToken.Length != 43)
            return new(PairingExchangeStatus.TokenInvalid);
        if (registration.ProtocolVersion != 1)
        {
            return new(PairingExchangeStatus.ProtocolUnsupported);
        }
        if (!IsValid(registration))
            return new(PairingExchangeStatus.RegistrationInvalid);

        var session = await pairingSessions.GetAsync(pairingSessionId, cancellationToken)
            .ConfigureAwait(false);
        if (session is null || session.ServerId != serverId)
            return new(PairingExchangeStatus.TokenInvalid);

        var candidateHash = hashes.ComputeHash(Encoding.UTF8.GetBytes(oneTimePairingToken));
        if (!hashes.FixedTimeEquals(candidateHash, session.TokenHash))
            return new(PairingExchangeStatus.TokenInvalid);
        // The token must match before TokenUsed or TokenExpired is reported, so callers without
        // the token learn nothing about the session's state.
        if (session.Status == PairingSessionStatus.Consumed || session.ConsumedAt is not null)
            return new(PairingExchangeStatus.TokenUsed);

        var now = clock.UtcNow;
        // A session past ExpiresAt is marked expired in the store even if its stored status is
        // still Pending. Because the comparison is >=, a session created at time t fails from
        // exactly t plus five minutes.
        if (session.Status == PairingSessionStatus.Expired || now >= session.ExpiresAt)
        {
            await pairingSessions.MarkExpiredAsync(session.Id, now, cancellationToken)
                .ConfigureAwait(false);
            return new(PairingExchangeStatus.TokenExpired);
        }

        MobileDevice? device = null;
        string? credential = null;
        // The checks above read the session once, but the store's completion result decides the
        // outcome, so it can still report the session as consumed or expired.
        var result = await pairingSessions.CompleteAsync(
                session.Id,
                now,
                registration.DeviceInstallationId,
                previous =>
                {
                    // When the store passes an earlier device, its id and CreatedAt are kept while
                    // a new secret and credential hash replace the old ones; otherwise a new id is
                    // drawn.
                    var deviceId = previous?.Id ?? ids.NewId();
                    var secret = SecretEncoding.ToBase64Url(
                        random.GetBytes(SecretByteCount));
                    // This "<32 hex digits>.<secret>" string is the form that DeviceAccessService
                    // parses back into a device id.
                    credential = $"{deviceId:N}.{secret}";
                    return device = new MobileDevice(
                        deviceId, registration.DeviceInstallationId,
                        registration.DisplayName, registration.Platform,
                        registration.Manufacturer, registration.Model,
                        registration.OsVersion, registration.AppVersion,
                        registration.ProtocolVersion, MobileDeviceStatus.Active,
                        now, null, null,
                        hashes.ComputeHash(Encoding.UTF8.GetBytes(credential)),
                        previous?.CreatedAt ?? now);
                },
                cancellationToken)
            .ConfigureAwait(false);

        // device and credential are set inside the callback and returned only on Completed; any
        // other completion result maps to TokenInvalid.
        return result switch
        {
            PairingCompletionResult.Completed =>
                new(PairingExchangeStatus.Succeeded, device, credential),
            PairingCompletionResult.AlreadyConsumed => new(PairingExchangeStatus.TokenUsed),
            PairingCompletionResult.Expired => new(PairingExchangeStatus.TokenExpired),
            _ => new(PairingExchangeStatus.TokenInvalid)
        };
    }

    /// <summary>
    /// Every text field must be non-blank and within its own limit, and the installation id must
    /// not be empty.
    /// </summary>
    private static bool IsValid(MobileDeviceRegistration registration)
        => registration.DeviceInstallationId != Guid.Empty &&
           IsValidText(registration.DisplayName, 100) &&
           IsValidText(registration.Platform, 32) &&
           IsValidText(registration.Manufacturer, 100) &&
           IsValidText(registration.Model, 100) &&
           IsValidText(registration.OsVersion, 50) &&
           IsValidText(registration.AppVersion, 50);

    private static bool IsValidText(string value, int maximumLength)
        => !string.IsNullOrWhiteSpace(value) && value.Length <= maximumLength;
}
