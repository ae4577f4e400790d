/*
 * Implements the sync layer's hashing, random-byte, envelope-encoding and event-validation
 * interfaces with .NET cryptography and System.Text.Json.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Belsarel.Leltar.Application.Sync;
using Belsarel.Leltar.Domain.Sync;

namespace Belsarel.Leltar.Infrastructure.Sync;

public sealed class Sha256SyncHashProvider : ISyncHashProvider
{
    public byte[] ComputeHash(ReadOnlySpan<byte> value) => SHA256.HashData(value);

    /// <summary>
    /// The comparison takes the same time wherever the inputs first differ.
    /// </summary>
    public bool FixedTimeEquals(ReadOnlySpan<byte> left, ReadOnlySpan<byte> right) => CryptographicOperations.FixedTimeEquals(left, right);
}

public sealed class SecureRandom : ISecureRandom
{
    public byte[] GetBytes(int byteCount) => RandomNumberGenerator.GetBytes(byteCount);
}

public sealed class JsonEventEnvelopeEncoder : IEventEnvelopeEncoder
{
    public byte[] Encode(MobileEventEnvelope envelope) => JsonSerializer.SerializeToUtf8Bytes(envelope);
}

public sealed class JsonObjectEventPolicy : IMobileEventPolicy
{
    /// <summary>
    /// A payload is accepted only when it parses as JSON with an object at the root. An array, a
    /// scalar, empty bytes or malformed JSON all give the permanent PAYLOAD_INVALID failure.
    /// </summary>
    public EventValidationResult Validate(MobileEventEnvelope envelope)
    {
        try
        {
            using var payload = JsonDocument.Parse(envelope.PayloadBytes);
            if (payload.RootElement.ValueKind == JsonValueKind.Object) return EventValidationResult.Valid;
        }
        catch (JsonException)
        {
        }
        return EventValidationResult.PermanentFailure("PAYLOAD_INVALID");
    }
}
