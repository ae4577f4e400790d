/*
 * Runs the web host in memory through WebApplicationFactory. Its Leltar connection string points
 * at a temporary SQLite file, and ISyncClock is replaced with a settable TestClock. Tests pair a
 * device by creating a pairing session and exchanging its one-time token. They then call device
 * endpoints with the returned bearer credential plus X-Request-Id and X-Protocol-Version headers.
 * Coverage includes pairing token states, assignment listing, idempotent event upload with
 * duplicate and conflict results, per-event validation codes, admin endpoints refused for a set
 * remote address, and device revocation.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Belsarel.Leltar.Application.Sync;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace Belsarel.Leltar.Tests;

public sealed class SyncHostTests : IDisposable
{
    /// <summary>
    /// These ids are static and shared by every test. Each test still gets its own database,
    /// because xUnit creates a new instance per test.
    /// </summary>
    private static readonly Guid CycleId = Guid.NewGuid(), OperatorId = Guid.NewGuid();
    private readonly TestDatabase _database = new();
    private readonly TestClock _clock = new();
    private readonly WebApplicationFactory<Program> _factory;
    private readonly HttpClient _client;

    public SyncHostTests()
    {
        // The test clock is registered as a singleton, so moving it forward here changes the time
        // the host sees.
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host
            .UseSetting("ConnectionStrings:Leltar", _database.ConnectionString)
            .ConfigureTestServices(services => services.AddSingleton<ISyncClock>(_clock)));
        _client = _factory.CreateClient();
    }

    public void Dispose() => _database.Dispose();

    [Fact]
    public async Task A_paired_device_lists_its_assignment_and_uploads_events_idempotently()
    {
        var (deviceId, credential) = await PairAsync();
        // Only the credential's length is asserted.
        Assert.Equal(76, credential.Length);

        var assignments = await SendAsync(HttpMethod.Get, "/api/v1/assignments", credential);
        var assignment = Assert.Single((await assignments.Content.ReadFromJsonAsync<JsonElement>()).EnumerateArray());
        Assert.Equal(CycleId, assignment.GetProperty("cycleId").GetGuid());
        // CreateSessionAsync sends two location ids, which is the count reported back.
        Assert.Equal(2, assignment.GetProperty("locationCount").GetInt32());

        var batch = new[] { Event(deviceId, Guid.NewGuid()), Event(deviceId, Guid.NewGuid()) };
        // Resending the same two event ids gives Duplicate with idempotentReplay true. Reusing an
        // event id with a different payload gives Conflict instead.
        Assert.Equal(["Accepted", "Accepted"], await UploadAsync(credential, batch, "status"));
        Assert.Equal(["Duplicate", "Duplicate"], await UploadAsync(credential, batch, "status"));
        Assert.Equal(["True", "True"], await UploadAsync(credential, batch, "idempotentReplay"));
        Assert.Equal(["Conflict"], await UploadAsync(credential, [batch[0] with { Payload = new { rawValue = "MÁS" } }], "status"));
    }

    [Fact]
    public async Task Pairing_refuses_wrong_reused_and_expired_tokens()
    {
        var session = await CreateSessionAsync();
        // A wrong token of the same shape is TokenInvalid. The right token succeeds once and then
        // reports TokenUsed.
        Assert.Equal("TokenInvalid", await ExchangeStatusAsync(session.Id, new string('A', 43)));
        Assert.Equal("Succeeded", await ExchangeStatusAsync(session.Id, session.Token));
        Assert.Equal("TokenUsed", await ExchangeStatusAsync(session.Id, session.Token));

        var late = await CreateSessionAsync();
        // Advancing the clock by exactly the time-to-live already counts as expired.
        _clock.UtcNow += PairingService.PairingTimeToLive;
        Assert.Equal("TokenExpired", await ExchangeStatusAsync(late.Id, late.Token));
        // A session with no location ids is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await _client.PostAsJsonAsync("/api/v1/pairing-sessions", new { cycleId = CycleId, operatorId = OperatorId, locationIds = Array.Empty<Guid>() })).StatusCode);

        // An exchange body holding only the session id fails request validation with
        // VALIDATION_FAILED instead of returning a pairing status.
        var incomplete = await _client.PostAsJsonAsync("/api/v1/pairing/exchange", new { pairingSessionId = late.Id });
        Assert.Equal(HttpStatusCode.BadRequest, incomplete.StatusCode);
        Assert.Equal("VALIDATION_FAILED", (await incomplete.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
    }

    [Fact]
    public async Task Device_calls_check_credential_revocation_request_and_payload()
    {
        var (deviceId, credential) = await PairAsync();
        // Changing the credential's last character, or sending no credential, gives 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await SendAsync(HttpMethod.Get, "/api/v1/assignments", credential[..^1] + "x")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await SendAsync(HttpMethod.Get, "/api/v1/assignments", null)).StatusCode);

        // Both an empty events array and a missing X-Request-Id header give 400.
        var empty = await SendAsync(HttpMethod.Post, "/api/v1/events", credential, new { events = Array.Empty<object>() });
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Equal("VALIDATION_FAILED", (await empty.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Post, "/api/v1/events", credential, new { events = new[] { Event(deviceId, Guid.NewGuid()) } }, requestId: null)).StatusCode);

        // Each event in a batch gets its own result. An unknown event type is VALIDATION_FAILED,
        // and a payload sent as the JSON array [1] is PAYLOAD_INVALID.
        var rejected = await UploadAsync(credential, [Event(deviceId, Guid.NewGuid()) with { EventType = "Teleported" }, Event(deviceId, Guid.NewGuid()) with { Payload = new[] { 1 } }], "resultCode");
        Assert.Equal(["VALIDATION_FAILED", "PAYLOAD_INVALID"], rejected);

        // Sends raw requests through the test server with a remote IP address set. Creating a
        // pairing session and deleting a device are both refused with 403 for that address.
        foreach (var (method, path) in new[] { ("POST", "/api/v1/pairing-sessions"), ("DELETE", $"/api/v1/devices/{deviceId}") })
            Assert.Equal((int)HttpStatusCode.Forbidden, (await _factory.Server.SendAsync(context =>
            {
                (context.Request.Method, context.Request.Path) = (method, path);
                context.Connection.RemoteIpAddress = IPAddress.Parse("192.0.2.7");
            })).Response.StatusCode);
        // Through the normal client the delete succeeds with 204. The revoked credential then gets
        // 403 rather than 401, and a second delete gives 404.
        Assert.Equal(HttpStatusCode.NoContent, (await _client.DeleteAsync($"/api/v1/devices/{deviceId}")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(HttpMethod.Get, "/api/v1/assignments", credential)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _client.DeleteAsync($"/api/v1/devices/{deviceId}")).StatusCode);
    }

    /// <summary>
    /// Payload is typed object so a test can send any JSON value, including an array.
    /// </summary>
    private sealed record EventRequest(int ProtocolVersion, int EventSchemaVersion, Guid EventId, string EventType, Guid CycleId, Guid DeviceId, Guid OperatorId, DateTimeOffset OccurredAtDevice, object Payload);

    /// <summary>
    /// Every event carries protocol and schema version 1, the class's cycle and operator ids, and
    /// the same scan payload.
    /// </summary>
    private static EventRequest Event(Guid deviceId, Guid eventId) =>
        new(1, 1, eventId, "AssetScanned", CycleId, deviceId, OperatorId, DateTimeOffset.Parse("2026-12-11T08:00:00+01:00"), new { rawValue = "ABC123" });

    /// <summary>
    /// Creates a session for the shared cycle and operator with two fresh location ids. Returns the
    /// session id and one-time token read from the response body.
    /// </summary>
    private async Task<(Guid Id, string Token)> CreateSessionAsync()
    {
        var response = await _client.PostAsJsonAsync("/api/v1/pairing-sessions", new { cycleId = CycleId, operatorId = OperatorId, locationIds = new[] { Guid.NewGuid(), Guid.NewGuid() } });
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        return (body.GetProperty("pairingSessionId").GetGuid(), body.GetProperty("oneTimePairingToken").GetString()!);
    }

    /// <summary>
    /// A fresh installation id is sent on every call, so each exchange registers a new
    /// installation.
    /// </summary>
    private Task<HttpResponseMessage> ExchangeAsync(Guid sessionId, string token) => _client.PostAsJsonAsync("/api/v1/pairing/exchange", new
    {
        pairingSessionId = sessionId,
        oneTimePairingToken = token,
        registration = new { deviceInstallationId = Guid.NewGuid(), displayName = "Raktár 1", platform = "Android", manufacturer = "Zebra", model = "TC21", osVersion = "13", appVersion = "1.0.0", protocolVersion = 1 }
    });

    /// <summary>
    /// Reads only the status field of the exchange response.
    /// </summary>
    private async Task<string?> ExchangeStatusAsync(Guid sessionId, string token) =>
        (await (await ExchangeAsync(sessionId, token)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("status").GetString();

    /// <summary>
    /// Creates a session and exchanges it at once, returning the new device id and its bearer
    /// credential.
    /// </summary>
    private async Task<(Guid DeviceId, string Credential)> PairAsync()
    {
        var session = await CreateSessionAsync();
        var body = await (await ExchangeAsync(session.Id, session.Token)).Content.ReadFromJsonAsync<JsonElement>();
        return (body.GetProperty("deviceId").GetGuid(), body.GetProperty("deviceCredential").GetString()!);
    }

    /// <summary>
    /// The bearer header is added only when a credential is given, and X-Request-Id only when
    /// requestId is not null. Every call that keeps the default shares the id "request-1".
    /// </summary>
    private Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string? credential, object? body = null, string? requestId = "request-1")
    {
        var request = new HttpRequestMessage(method, path) { Content = body is null ? null : JsonContent.Create(body) };
        if (credential is not null) request.Headers.Add("Authorization", "Bearer " + credential);
        if (requestId is not null) request.Headers.Add("X-Request-Id", requestId);
        request.Headers.Add("X-Protocol-Version", "1");
        return _client.SendAsync(request);
    }

    /// <summary>
    /// Returns one field from each acknowledgement in response order as strings.
    /// JsonElement.ToString renders booleans as "True" and "False".
    /// </summary>
    private async Task<string[]> UploadAsync(string credential, EventRequest[] events, string field)
    {
        var response = await SendAsync(HttpMethod.Post, "/api/v1/events", credential, new { events });
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        return body.GetProperty("acknowledgements").EnumerateArray().Select(item => item.GetProperty(field).ToString()).ToArray();
    }

    /// <summary>
    /// Setting UtcNow moves the host's time, which drives pairing expiry.
    /// </summary>
    private sealed class TestClock : ISyncClock
    {
        public DateTimeOffset UtcNow { get; set; } = DateTimeOffset.UtcNow;
    }
}
