/*
 * Holds three small helpers in separate namespaces. The first turns UTF-8 text into a lowercase
 * hex MD5 string. The second only forwards exceptions to Bingo.Infrastructure.Logs.Logger. The
 * third stretches an image file to a fixed size and saves it in the source image's format. The
 * helpers share no state and can be called in any order.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;
using System.Text;

namespace QuasaLia.WACommon.Security
{
    /// <summary>
    /// MD5加密
    /// </summary>
    public class MD5Encryptor
    {
        /// <summary>
        /// UTF-8文本的MD5十六进制串
        /// </summary>
        public string MD5HashFromString(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    // "x2" gives two lowercase hex digits per byte, so the 16-byte digest always
                    // becomes a 32-character string. A null text makes Encoding.UTF8.GetBytes
                    // throw before any hashing.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}

namespace QuasaLia.WACommon.Log
{
    /// <summary>
    /// 错误日志
    /// </summary>
    public static class Logger
    {
        public static void WriteErrorLog(Exception ex)
        {
            Bingo.Infrastructure.Logs.Logger.WriteErrorLog(ex);
        }
    }
}

namespace WACommon
{
    /// <summary>
    /// 图片处理
    /// </summary>
    public static class ImageOperator
    {
        /// <summary>
        /// 生成缩略图
        /// </summary>
        /// <param name="resolution">宽x高，如 50x50</param>
        /// <param name="mode">HW：缩放到指定的宽和高</param>
        public static void MakeThumbnail(string originalPath, string thumbnailPath, string resolution, string mode)
        {
            // The resolution must be "<width>x<height>" with a lowercase x: "120x80" gives width
            // 120 and height 80. A missing part throws IndexOutOfRangeException, and a non-number
            // throws FormatException.
            string[] size = resolution.Split('x');
            int width = int.Parse(size[0]);
            int height = int.Parse(size[1]);
            using (Image original = Image.FromFile(originalPath))
            using (Bitmap thumbnail = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(thumbnail))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    // The image is drawn into the whole target rectangle, so the aspect ratio is
                    // not kept: a 400x200 source at "50x50" is squeezed into a square.
                    g.DrawImage(original, 0, 0, width, height);
                }
                // Saving with original.RawFormat keeps the source's file format, so a JPEG source
                // gives a JPEG thumbnail whatever extension thumbnailPath has.
                thumbnail.Save(thumbnailPath, original.RawFormat);
            }
        }
    }
}
