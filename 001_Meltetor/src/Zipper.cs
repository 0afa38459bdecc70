/*
 * Compresses byte arrays and strings with BZip2, returning raw bytes or Base64 text, and reverses
 * the process. Every compressed form is a 4-byte length of the uncompressed data, written by
 * BinaryWriter in little-endian order, followed by the BZip2 stream. Each decompressor reads that
 * length first to size its buffer. Strings are converted through UTF-8, and the Encoding given to
 * the readers and writers does not affect the integer prefix, so the byte layouts of all methods
 * match.
 */
using UnityEngine;
using System.IO;
using ICSharpCode.SharpZipLib.BZip2;
using System;
public static class Zipper
{
    /// <summary>
    /// Null input throws at item.Length; an empty array still gets a zero prefix followed by BZip2
    /// output.
    /// </summary>
    public static byte[] CompressBytes(byte[] item)
    {
        MemoryStream outStream = null;
        BZip2OutputStream zippedStream = null;
        try
        {
            outStream = new MemoryStream();
            int len = item.Length;
            using (BinaryWriter writer = new BinaryWriter(outStream))
            {
                // The length is written before the compressor is attached, so it sits uncompressed
                // at the front: 1000 input bytes give the prefix E8 03 00 00.
                writer.Write(len);
                zippedStream = new BZip2OutputStream(outStream);
                zippedStream.Write(item, 0, len);
                // Closing the BZip2 stream writes its final block, so the output is only complete
                // after this call.
                zippedStream.Close();
                outStream.Close();
                writer.Close();
            }
        }
        finally
        {
            if (zippedStream != null)
                zippedStream.Dispose();
            if (outStream != null)
                outStream.Dispose();
        }
        // MemoryStream.ToArray still works after the stream is closed and disposed, so the buffer
        // can be read here, after the finally block.
        return outStream.ToArray();
    }
    /// <summary>
    /// Expects the layout from CompressBytes; data shorter than 4 bytes makes ReadInt32 throw
    /// EndOfStreamException.
    /// </summary>
    public static byte[] DecompressBytes(byte[] data)
    {
        MemoryStream m = null;
        BZip2InputStream bz2 = null;
        byte[] de = null;
        try
        {
            m = new MemoryStream(data);
            using (var reader = new BinaryReader(m))
            {
                int len = reader.ReadInt32();
                // The BZip2 reader starts on the same stream, now positioned just past the 4-byte
                // prefix.
                bz2 = new BZip2InputStream(m);
                // The buffer size comes from the prefix, so a prefix of 1000 yields a 1000-byte
                // result whatever the compressed size.
                de = new byte[len];
                bz2.Read(de, 0, de.Length);
                bz2.Close();
                m.Close();
                reader.Close();
            }
        }
        finally
        {
            if (bz2 != null)
                bz2.Dispose();
            if (m != null)
                m.Dispose();
        }
        return de;
    }

    /// <summary>
    /// Same layout as CompressBytes, returned as Base64 text.
    /// </summary>
    public static string CompressBytesToBase64String(byte[] item)
    {
        MemoryStream outStream = null;
        BZip2OutputStream zippedStream = null;
        String returnBytes = null;
        try
        {
            outStream = new MemoryStream();
            int len = item.Length;
            using (BinaryWriter writer = new BinaryWriter(outStream))
            {
                writer.Write(len);
                zippedStream = new BZip2OutputStream(outStream);
                zippedStream.Write(item, 0, len);
                zippedStream.Close();
                returnBytes = Convert.ToBase64String(outStream.ToArray());
                outStream.Close();
                writer.Close();
            }
        }
        finally
        {
            if (zippedStream != null)
                zippedStream.Dispose();
            if (outStream != null)
                outStream.Dispose();
        }
        return returnBytes;
    }

    /// <summary>
    /// Reverses CompressBytesToBase64 by decoding the text, then reading the same prefix and BZip2
    /// data.
    /// </summary>
    public static byte[] DecompressBytesFromBase64String(String compbytes)
    {
        byte[] de = null;
        MemoryStream m = null;
        BZip2InputStream bz2 = null;
        try
        {
            // Invalid Base64 throws FormatException here, before any stream exists, so the finally
            // block only sees nulls.
            m = new MemoryStream(Convert.FromBase64String(compbytes));
            using (var reader = new BinaryReader(m, System.Text.Encoding.UTF8))
            {
                int len = reader.ReadInt32();
                bz2 = new BZip2InputStream(m);
                de = new byte[len];
                bz2.Read(de, 0, de.Length);
                bz2.Close();
                m.Close();
                reader.Close();
            }
        }
        finally
        {
            if (bz2 != null)
                bz2.Dispose();
            if (m != null)
                m.Dispose();
        }
        return de;
    }

    public static string CompressStringToBase64(string sBuffer)
    {
        MemoryStream outStream = null;
        BZip2OutputStream zippedStream = null;
        String returnBytes = null;
        try
        {
            outStream = new MemoryStream();
            // The prefix counts UTF-8 bytes, not characters: "é" is 1 character but 2 bytes, so
            // its prefix is 2.
            byte[] item = System.Text.Encoding.UTF8.GetBytes(sBuffer);
            int len = item.Length;
            using (BinaryWriter writer = new BinaryWriter(outStream, System.Text.Encoding.UTF8))
            {
                writer.Write(len);
                zippedStream = new BZip2OutputStream(outStream);
                zippedStream.Write(item, 0, item.Length);
                zippedStream.Close();
                returnBytes = Convert.ToBase64String(outStream.ToArray());
                outStream.Close();
                writer.Close();
            }
        }
        finally
        {
            if (zippedStream != null)
                zippedStream.Dispose();
            if (outStream != null)
                outStream.Dispose();
        }
        return returnBytes;
    }

    /// <summary>
    /// Reverses CompressStringToBase64 and decodes the restored bytes as UTF-8.
    /// </summary>
    public static string DecompressStringFromBase64(String compbytes)
    {
        string str;
        MemoryStream m = null;
        BZip2InputStream bz2 = null;
        try
        {

            m = new MemoryStream(Convert.FromBase64String(compbytes));
            using (var reader = new BinaryReader(m, System.Text.Encoding.UTF8))
            {
                int len = reader.ReadInt32();
                bz2 = new BZip2InputStream(m);
                byte[] de = new byte[len];
                bz2.Read(de, 0, de.Length);
                bz2.Close();
                m.Close();
                str = System.Text.Encoding.UTF8.GetString(de);
                reader.Close();
            }
        }
        finally
        {
            if (bz2 != null)
                bz2.Dispose();
            if (m != null)
                m.Dispose();
        }
        return str;
    }

    /// <summary>
    /// Same layout as CompressStringToBase64 without the Base64 step, so DecompressBytes can also
    /// read its output.
    /// </summary>
    public static byte[] CompressStringToByteArray(string sBuffer)
    {
        MemoryStream outStream = null;
        BZip2OutputStream zippedStream = null;
        try
        {
            outStream = new MemoryStream();
            byte[] item = System.Text.Encoding.UTF8.GetBytes(sBuffer);
            int len = item.Length;
            using (BinaryWriter writer = new BinaryWriter(outStream, System.Text.Encoding.UTF8))
            {
                writer.Write(len);
                zippedStream = new BZip2OutputStream(outStream);
                zippedStream.Write(item, 0, item.Length);
                zippedStream.Close();
                outStream.Close();
                writer.Close();
            }
        }
        finally
        {
            if (zippedStream != null)
                zippedStream.Dispose();
            if (outStream != null)
                outStream.Dispose();
        }
        // Reads the closed stream, as in CompressBytes.
        return outStream.ToArray();
    }

    /// <summary>
    /// Accepts output of CompressStringToByteArray or CompressBytes; bytes that are not valid UTF-8
    /// are decoded with replacement characters.
    /// </summary>
    public static string DecompressStringFromByteArray(byte[] compbytes)
    {
        string str;
        MemoryStream m = null;
        BZip2InputStream bz2 = null;
        try
        {

            m = new MemoryStream(compbytes);
            using (var reader = new BinaryReader(m, System.Text.Encoding.UTF8))
            {
                int len = reader.ReadInt32();
                bz2 = new BZip2InputStream(m);
                byte[] de = new byte[len];
                bz2.Read(de, 0, de.Length);
                bz2.Close();
                m.Close();
                str = System.Text.Encoding.UTF8.GetString(de);
                reader.Close();
            }
        }
        finally
        {
            if (bz2 != null)
                bz2.Dispose();
            if (m != null)
                m.Dispose();
        }
        return str;
    }

}
