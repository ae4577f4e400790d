/*
 * Hosts the sync HTTP API. It registers the SQLite store and the hashing, random and validation
 * services for dependency injection and applies the schema before serving. It maps endpoints to
 * create pairing sessions, exchange pairing tokens for device credentials, list a device's
 * assignments, ingest event batches and revoke devices. Session creation and revocation accept
 * only loopback callers or those with no remote address. The assignment and event endpoints
 * authenticate the device through AuthenticateAsync from a bearer credential and a protocol
 * header.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Belsarel.Leltar.Application.Imports;
using Belsarel.Leltar.Application.Sync;
using Belsarel.Leltar.Domain.Sync;
using Belsarel.Leltar.Infrastructure;
using Belsarel.Leltar.Infrastructure.Sync;
using Belsarel.Leltar.SyncHost.Contracts.V1;

var builder = WebApplication.CreateBuilder(args);
// Enums travel as their names in JSON bodies, both in requests and in responses.
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));
builder.Services.AddSingleton(services => new SqliteDatabase(services.GetRequiredService<IConfiguration>().GetConnectionString("Leltar")
    ?? throw new InvalidOperationException("ConnectionStrings:Leltar is required.")));
// One store instance serves all three store interfaces, so they share a single SqliteDatabase.
builder.Services.AddSingleton<SqliteSyncStore>();
builder.Services.AddSingleton<IPairingSessionStore>(services => services.GetRequiredService<SqliteSyncStore>());
builder.Services.AddSingleton<IMobileDeviceStore>(services => services.GetRequiredService<SqliteSyncStore>());
builder.Services.AddSingleton<IMobileEventReceiptStore>(services => services.GetRequiredService<SqliteSyncStore>());
builder.Services.AddSingleton<ISyncClock, SystemClock>();
builder.Services.AddSingleton<ISyncIdGenerator, GuidAssetIdGenerator>();
builder.Services.AddSingleton<ISecureRandom, SecureRandom>();
builder.Services.AddSingleton<ISyncHashProvider, Sha256SyncHashProvider>();
builder.Services.AddSingleton<IEventEnvelopeEncoder, JsonEventEnvelopeEncoder>();
builder.Services.AddSingleton<IMobileEventPolicy, JsonObjectEventPolicy>();
// Built by hand to pass the Sync:ServerId setting as the first constructor argument.
builder.Services.AddSingleton(services => new PairingService(
    services.GetRequiredService<IConfiguration>().GetValue<Guid>("Sync:ServerId"), services.GetRequiredService<IPairingSessionStore>(),
    services.GetRequiredService<ISyncClock>(), services.GetRequiredService<ISecureRandom>(), services.GetRequiredService<ISyncHashProvider>(),
    services.GetRequiredService<ISyncIdGenerator>()));
builder.Services.AddSingleton<DeviceAccessService>();
builder.Services.AddSingleton<EventIngestionService>();

var app = builder.Build();
// The schema is applied before app.Run starts accepting requests.
await app.Services.GetRequiredService<SqliteDatabase>().InitializeAsync();

app.MapPost("/api/v1/pairing-sessions", async (PairingConfiguration? configuration, HttpContext context, PairingService pairing, CancellationToken cancellationToken) =>
{
    if (!IsLocal(context)) return Results.StatusCode(StatusCodes.Status403Forbidden);
    try
    {
        // A missing body creates a session without cycle, operator or locations. An
        // ArgumentException from the service becomes a 400 VALIDATION_FAILED response.
        var created = configuration is null ? await pairing.CreateAsync(cancellationToken) : await pairing.CreateAsync(configuration, cancellationToken);
        return Results.Ok(new { pairingSessionId = created.Session.Id, oneTimePairingToken = created.OneTimePairingToken, expiresAt = created.Session.ExpiresAt });
    }
    catch (ArgumentException exception)
    {
        return Results.BadRequest(new { code = "VALIDATION_FAILED", message = exception.Message });
    }
});

app.MapPost("/api/v1/pairing/exchange", async (PairingExchangeRequest request, PairingService pairing, CancellationToken cancellationToken) =>
{
    try
    {
        var result = await pairing.ExchangeAsync(request.PairingSessionId, request.OneTimePairingToken, request.Registration, cancellationToken);
        // Any status other than Succeeded comes back as a 400 that carries only the status, with
        // no credential.
        return result.Status == PairingExchangeStatus.Succeeded
            ? Results.Ok(new { status = result.Status, deviceId = result.Device!.Id, deviceCredential = result.DeviceCredential })
            : Results.BadRequest(new { status = result.Status });
    }
    catch (ArgumentException exception)
    {
        return Results.BadRequest(new { code = "VALIDATION_FAILED", message = exception.Message });
    }
});

app.MapGet("/api/v1/assignments", async (HttpRequest request, DeviceAccessService access, SqliteSyncStore store, CancellationToken cancellationToken) =>
{
    var (device, failure) = await AuthenticateAsync(request, access, cancellationToken);
    // failure is set whenever device is null and holds the 401, 403 or 400 response chosen by
    // AuthenticateAsync.
    if (device is null) return failure!;
    var assignments = await store.ListAssignmentsAsync(device.Id, cancellationToken);
    // Each summary carries only the number of locations, not their ids.
    return Results.Ok(assignments.Select(assignment => new AssignmentSummary(
        assignment.Id, assignment.CycleId, assignment.OperatorId, assignment.Status.ToString(), assignment.LocationIds.Count, assignment.AssignedAt)));
});

app.MapPost("/api/v1/events", async (EventBatchRequest batch, HttpRequest request, DeviceAccessService access, EventIngestionService ingestion, CancellationToken cancellationToken) =>
{
    var (device, failure) = await AuthenticateAsync(request, access, cancellationToken);
    if (device is null) return failure!;
    // An unknown event type name maps to -1, which is not a defined enum value, so the event
    // reaches ingestion instead of failing the request here. A missing payload becomes empty
    // bytes, and a present one becomes its raw JSON text encoded as UTF-8.
    var events = (batch.Events ?? []).Select(item => new MobileEventEnvelope(
        item.ProtocolVersion, item.EventSchemaVersion, item.EventId,
        Enum.TryParse<MobileEventType>(item.EventType, out var eventType) ? eventType : (MobileEventType)(-1),
        item.CycleId, item.DeviceId, item.OperatorId, item.OccurredAtDevice,
        item.Payload.ValueKind == JsonValueKind.Undefined ? [] : Encoding.UTF8.GetBytes(item.Payload.GetRawText()))).ToArray();
    try
    {
        // Only the first X-Request-Id value is passed on, or null when the header is absent.
        return Results.Ok(await ingestion.IngestAsync(device.Id, events, request.Headers["X-Request-Id"].FirstOrDefault(), cancellationToken));
    }
    catch (SyncRequestValidationException exception)
    {
        return Results.BadRequest(new { code = exception.Code, message = exception.Message });
    }
});

// A non-local caller gets 403 before revocation is tried; otherwise the result is 204 when the
// service reports a revocation, and 404 when it does not.
app.MapDelete("/api/v1/devices/{deviceId:guid}", async (Guid deviceId, HttpContext context, DeviceAccessService access, CancellationToken cancellationToken) =>
    !IsLocal(context) ? Results.StatusCode(StatusCodes.Status403Forbidden)
    : await access.RevokeAsync(deviceId, cancellationToken) ? Results.NoContent() : Results.NotFound());

app.Run();

// A request with no remote address counts as local.
static bool IsLocal(HttpContext context) => context.Connection.RemoteIpAddress is not { } address || IPAddress.IsLoopback(address);

static async Task<(MobileDevice? Device, IResult? Failure)> AuthenticateAsync(HttpRequest request, DeviceAccessService access, CancellationToken cancellationToken)
{
    var authorization = request.Headers.Authorization.ToString();
    // The scheme match is case-sensitive and needs exactly Bearer plus one space; any other header
    // gives a null credential.
    var credential = authorization.StartsWith("Bearer ", StringComparison.Ordinal) ? authorization["Bearer ".Length..] : null;
    // A missing or non-numeric version header becomes 0.
    var protocolVersion = int.TryParse(request.Headers["X-Protocol-Version"], out var version) ? version : 0;
    var result = await access.AuthenticateAsync(credential, protocolVersion, cancellationToken);
    // Any status other than the three listed becomes 401.
    return result.Status switch
    {
        DeviceAuthenticationStatus.Authenticated => (result.Device, null),
        DeviceAuthenticationStatus.Revoked => (null, Results.StatusCode(StatusCodes.Status403Forbidden)),
        DeviceAuthenticationStatus.ProtocolUnsupported => (null, Results.BadRequest(new { code = "PROTOCOL_UNSUPPORTED", message = "Protocol version 1 is required." })),
        _ => (null, Results.Unauthorized())
    };
}
