/*
 * Abstracts a source of random bytes, returning byteCount bytes per call.
 */
namespace Belsarel.Leltar.Application.Sync;

public interface ISecureRandom
{
    byte[] GetBytes(int byteCount);
}
