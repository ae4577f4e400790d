/*
 * Abstracts hashing a byte span and comparing two byte spans for equality.
 */
namespace Belsarel.Leltar.Application.Sync;

public interface ISyncHashProvider
{
    byte[] ComputeHash(ReadOnlySpan<byte> value);
    bool FixedTimeEquals(ReadOnlySpan<byte> left, ReadOnlySpan<byte> right);
}
