// Stand-in for the outside library Bingo.Infrastructure (mail and logging), written from the site's calls.
// Mail templates come from App_Data/EmailTemplates.xml; mail goes out through SmtpClient as web.config sets it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Web.Hosting;
using System.Xml;

namespace Bingo.Infrastructure.Emails
{
    /// <summary>
    /// 邮件服务
    /// </summary>
    public class MailServer
    {
        public static readonly MailServer Instance = new MailServer();

        /// <summary>
        /// 以account为发件人创建邮件
        /// </summary>
        public BingoEmail CreateBingoEmail(string account)
        {
            return new BingoEmail(new MailAddress(account + "@" + new MailAddress(Settings.From).Host));
        }

        /// <summary>
        /// web.config的system.net/mailSettings/smtp
        /// </summary>
        internal static SmtpSection Settings
        {
            get { return (SmtpSection)System.Configuration.ConfigurationManager.GetSection("system.net/mailSettings/smtp"); }
        }
    }

    /// <summary>
    /// 按模板发送的邮件
    /// </summary>
    public class BingoEmail
    {
        private readonly MailAddress _from;

        public BingoEmail(MailAddress from)
        {
            _from = from;
        }

        /// <summary>
        /// 用values替换模板template中的{name}后发送给to
        /// </summary>
        public void Send(MailAddress to, string template, Dictionary<string, string> values)
        {
            var doc = new XmlDocument();
            doc.Load(HostingEnvironment.MapPath("~/App_Data/EmailTemplates.xml"));
            XmlNode node = doc.SelectSingleNode("/templates/template[@name='" + template + "']");
            if (node == null)
            {
                throw new ArgumentException("unknown mail template " + template);
            }
            string subject = node["subject"].InnerText;
            string body = node["body"].InnerText;
            foreach (var pair in values)
            {
                subject = subject.Replace("{" + pair.Key + "}", pair.Value);
                body = body.Replace("{" + pair.Key + "}", pair.Value);
            }
            using (var message = new MailMessage(_from, to))
            {
                message.Subject = subject;
                message.Body = body;
                message.IsBodyHtml = true;
                message.SubjectEncoding = message.BodyEncoding = System.Text.Encoding.UTF8;
                SmtpSection settings = MailServer.Settings;
                var client = new SmtpClient { DeliveryMethod = settings.DeliveryMethod };
                if (settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    client.PickupDirectoryLocation = settings.SpecifiedPickupDirectory.PickupDirectoryLocation;
                }
                else
                {
                    client.Host = settings.Network.Host;
                    client.Port = settings.Network.Port;
                }
                client.Send(message);
            }
        }
    }
}

namespace Bingo.Infrastructure.Logs
{
    /// <summary>
    /// 错误日志，写入App_Data/error.log
    /// </summary>
    public static class Logger
    {
        private static readonly object _lock = new object();

        public static void WriteErrorLog(Exception ex)
        {
            lock (_lock)
            {
                File.AppendAllText(HostingEnvironment.MapPath("~/App_Data/error.log"), DateTime.Now + " " + ex + Environment.NewLine);
            }
        }
    }
}
