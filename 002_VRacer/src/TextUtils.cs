/*
 * Converts between strings and UTF-8 byte arrays with no byte-order mark. StringToByteArray sizes
 * its buffer exactly with GetByteCount, so "héllo" yields 6 bytes.
 */
using System.Text;

public static class TextUtils
{
    public static byte[] StringToByteArray(string fileData)
    {
        Encoding encoding = Encoding.UTF8;
        byte[] data = new byte[encoding.GetByteCount(fileData)];
        encoding.GetBytes(fileData, 0, fileData.Length, data, 0);
        return data;
    }

    public static string ByteArrayToString(byte[] data)
    {
        return Encoding.UTF8.GetString(data, 0, data.Length);
    }
}
