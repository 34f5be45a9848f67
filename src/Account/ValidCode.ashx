<%@ WebHandler Language="C#" Class="ValidCode" %>
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.SessionState;

/// <summary>
/// 验证码：把随机的4位数字放入Session["validcode"]，并返回它的PNG图片
/// </summary>
public class ValidCode : IHttpHandler, IRequiresSessionState
{
    private static readonly Random _random = new Random();

    public void ProcessRequest(HttpContext context)
    {
        string code;
        lock (_random)
        {
            code = _random.Next(0, 10000).ToString("D4");
        }
        context.Session["validcode"] = code;

        using (Bitmap image = new Bitmap(80, 30))
        using (Graphics g = Graphics.FromImage(image))
        using (Font font = new Font("DejaVu Sans", 16, FontStyle.Bold))
        using (MemoryStream stream = new MemoryStream())
        {
            g.Clear(Color.White);
            g.DrawString(code, font, Brushes.Black, 6, 2);
            image.Save(stream, ImageFormat.Png);
            context.Response.ContentType = "image/png";
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            context.Response.BinaryWrite(stream.ToArray());
        }
    }

    public bool IsReusable
    {
        get { return true; }
    }
}
