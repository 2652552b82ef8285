/*
 * Converts image bytes and text for the caller. It saves a BMP buffer to disk, either as written
 * or re-encoded with System.Drawing. It turns bytes into uppercase hex, parses hex back into a
 * buffer the caller supplies, and wraps base64 char-array encoding. Arguments are typed object and
 * cast inside, so a wrong runtime type throws InvalidCastException. The methods share no state and
 * can be called in any order.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace HexFileIO
{
    /// <summary>
    /// 照片文件与十六进制、base64 文本
    /// </summary>
    internal static class HexFileCodec
    {
        /// <summary>
        /// 把 BMP 的前 length 个字节按 format 格式存为 path；不认识的格式返回 false
        /// </summary>
        internal static bool WriteFile(object path, object data, object format, int length)
        {
            ImageFormat imageFormat;
            // ToLower makes the format case-insensitive, so "JPG" and "jpg" both match. A null
            // format throws NullReferenceException.
            switch (((string) format).ToLower())
            {
                case "bmp":
                    // The bmp case copies the bytes without decoding them, so data must already
                    // hold a whole BMP file. File.Create replaces any existing file at path.
                    using (FileStream file = File.Create((string) path))
                    {
                        file.Write((byte[]) data, 0, length);
                    }
                    return true;
                case "jpg":
                case "jpeg":
                    imageFormat = ImageFormat.Jpeg;
                    break;
                case "png":
                    imageFormat = ImageFormat.Png;
                    break;
                case "gif":
                    imageFormat = ImageFormat.Gif;
                    break;
                default:
                    return false;
            }
            // Only the first length bytes are decoded. The nested using keeps the stream open for
            // as long as the Image exists, which GDI+ needs for an image loaded from a stream.
            using (MemoryStream bmp = new MemoryStream((byte[]) data, 0, length))
            using (Image image = Image.FromStream(bmp))
            {
                image.Save((string) path, imageFormat);
            }
            return true;
        }

        /// <summary>
        /// 大写十六进制文本
        /// </summary>
        internal static object ToHexString(object bytes, int offset, int count)
        {
            // BitConverter gives "0A-FF" for { 0x0A, 0xFF }, and removing the dashes leaves
            // "0AFF". A count of 0 gives an empty string.
            return BitConverter.ToString((byte[]) bytes, offset, count).Replace("-", "");
        }

        /// <summary>
        /// 把十六进制文本读入 buffer，最多 count 个字节，返回读入的字节数
        /// </summary>
        internal static int ParseHex(object hex, object buffer, int count)
        {
            string text = (string) hex;
            byte[] bytes = (byte[]) buffer;
            int n = 0;
            // Stops after count bytes, or when fewer than two characters remain, so a trailing odd
            // character is ignored. For example, "ABC" with count 5 writes 0xAB and returns 1.
            for (; n < count && 2 * n + 1 < text.Length; n++)
            {
                // A pair that is not hex throws FormatException. buffer must have room for the
                // bytes read, or this indexing throws.
                bytes[n] = Convert.ToByte(text.Substring(2 * n, 2), 16);
            }
            return n;
        }

        /// <summary>
        /// Convert.ToBase64CharArray，返回写入的字符数
        /// </summary>
        internal static int EncodeBase64Blocks(object src, int srcOffset, object dst, int dstOffset, int length, int options)
        {
            // options is cast to Base64FormattingOptions: 0 is None and 1 is InsertLineBreaks.
            // Each 3 input bytes give 4 characters, so 3 bytes return 4.
            return Convert.ToBase64CharArray((byte[]) src, srcOffset, length, (char[]) dst, dstOffset, (Base64FormattingOptions) options);
        }
    }
}
