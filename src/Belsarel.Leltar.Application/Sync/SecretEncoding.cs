/*
 * Encodes bytes as unpadded URL-safe Base64 text through the runtime's Base64Url.
 */
using System.Buffers.Text;

namespace Belsarel.Leltar.Application.Sync;

public static class SecretEncoding
{
    public static string ToBase64Url(byte[] bytes) => Base64Url.EncodeToString(bytes);
}
