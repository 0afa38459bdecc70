/*
 * Round-trips data through Zipper's byte and string compressors, both raw and as Base64, and
 * checks that every variant uses the same layout, in which a four-byte little-endian count of the
 * uncompressed bytes comes first.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

public class ZipperTests
{
    [Fact]
    public void LargeBytesComeBackFromBothCompressedForms()
    {
        // over a megabyte of loosely repeating text, so the BZip2 stream holds several blocks
        Random random = new Random(7);
        byte[] data = new byte[1200 * 1024];
        // A fixed seed makes the data the same on every run; each byte is one of the twelve
        // letters a to l.
        for (int i = 0; i < data.Length; i++) data[i] = (byte)('a' + random.Next(12));

        Assert.Equal(data, Zipper.DecompressBytes(Zipper.CompressBytes(data)));
        Assert.Equal(data, Zipper.DecompressBytesFromBase64String(Zipper.CompressBytesToBase64String(data)));
    }

    [Fact]
    public void AllVariantsShareTheLengthPrefixedLayout()
    {
        string text = "vélo ✓";
        byte[] packed = Zipper.CompressStringToByteArray(text);

        // "vélo ✓" is 6 characters but 9 UTF-8 bytes: v, l, o and the space take 1 byte each, é
        // takes 2 and ✓ takes 3.
        Assert.Equal(new byte[] { 9, 0, 0, 0 }, packed.Take(4)); // UTF-8 bytes, not characters
        Assert.Equal(text, Zipper.DecompressStringFromByteArray(packed));
        Assert.Equal(text, Encoding.UTF8.GetString(Zipper.DecompressBytes(packed)));
        Assert.Equal(text, Zipper.DecompressStringFromBase64(Zipper.CompressStringToBase64(text)));
        // Base64 of the raw packed bytes decodes the same way, so the Base64 form is that layout
        // encoded.
        Assert.Equal(text, Zipper.DecompressStringFromBase64(Convert.ToBase64String(packed)));
        // An empty input survives the round trip.
        Assert.Empty(Zipper.DecompressBytes(Zipper.CompressBytes(new byte[0])));
    }
}
