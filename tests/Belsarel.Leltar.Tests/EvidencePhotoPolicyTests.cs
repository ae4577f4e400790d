/*
 * Tests evidence photo validation on small hand-built byte sequences. A small image with a
 * matching hash is accepted and its SHA-256 is returned. A wrong hash, an added segment and an
 * oversized frame are each refused with an InvalidDataException whose message contains a given
 * fragment.
 */
using System.Security.Cryptography;
using Belsarel.Leltar.Application.Sync;

namespace Belsarel.Leltar.Tests;

public sealed class EvidencePhotoPolicyTests
{
    /// <summary>
    /// The size is written high byte first into two byte pairs, so 640 becomes 0x02, 0x80 twice;
    /// extraSegment goes in right after the first two bytes.
    /// </summary>
    private static byte[] Jpeg(int size, params byte[] extraSegment) =>
        [0xFF, 0xD8, .. extraSegment, 0xFF, 0xC0, 0x00, 0x0B, 0x08, (byte)(size >> 8), (byte)size, (byte)(size >> 8), (byte)size, 0x01, 0x01, 0x11, 0x00,
         0xFF, 0xDA, 0x00, 0x02, 0x12, 0x34, 0xFF, 0xD9];

    private static string Hash(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes));

    [Fact]
    public void A_small_jpeg_with_its_hash_is_accepted()
    {
        var photo = Jpeg(640);
        // The expected hash is passed in lower case and still matches, so hex case does not
        // matter.
        Assert.Equal(SHA256.HashData(photo), EvidencePhotoPolicy.Validate(photo, Hash(photo).ToLowerInvariant()));
    }

    [Fact]
    public void Wrong_hash_metadata_and_oversize_frames_are_refused()
    {
        var photo = Jpeg(640);
        Assert.Contains("ellenőrző", Assert.Throws<InvalidDataException>(() => EvidencePhotoPolicy.Validate(photo, Hash([1]))).Message);
        var withExif = Jpeg(640, 0xFF, 0xE1, 0x00, 0x04, 0x45, 0x78);
        Assert.Contains("metaadat", Assert.Throws<InvalidDataException>(() => EvidencePhotoPolicy.Validate(withExif, Hash(withExif))).Message);
        var large = Jpeg(2000);
        Assert.Contains("1600", Assert.Throws<InvalidDataException>(() => EvidencePhotoPolicy.Validate(large, Hash(large))).Message);
    }
}
