/*
 * Runs the OAuth 1.0a handshake with Sina Weibo. AuthorizationLinkGet fetches a request token and
 * builds the link the user is sent to; after the caller stores the returned verifier in Verifier,
 * AccessTokenGet trades it for an access token. Both go through Request, which signs the
 * parameters with HMAC-SHA1, sends them in the Authorization header of a POST and overwrites token
 * and tokenSecret from the reply. These fields carry state between the two steps, so the steps
 * must run in that order on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace WACommon.Web
{
    /// <summary>
    /// 新浪微博OAuth 1.0a客户端：服务器地址和应用的key/secret取自appSettings
    /// </summary>
    public class oAuthSina
    {
        /// <summary>
        /// Holds the request token after the first step and the access token after the second;
        /// empty until AuthorizationLinkGet runs.
        /// </summary>
        public string token = "";
        public string tokenSecret = "";
        public string Verifier = "";

        private readonly string _server = ConfigurationManager.AppSettings["SinaServer"];
        private readonly string _consumerKey = ConfigurationManager.AppSettings["SinaConsumerKey"];
        private readonly string _consumerSecret = ConfigurationManager.AppSettings["SinaConsumerSecret"];

        /// <summary>
        /// 取得request token，返回用户授权的地址
        /// </summary>
        public string AuthorizationLinkGet(string callback)
        {
            // tokenSecret is still empty here, so the signing key is just the encoded consumer
            // secret followed by "&".
            Request("request_token", new Dictionary<string, string> { { "oauth_callback", callback } });
            return _server + "/authorize?oauth_token=" + Encode(token) + "&oauth_callback=" + Encode(callback);
        }

        /// <summary>
        /// 用request token和verifier换取access token
        /// </summary>
        public void AccessTokenGet()
        {
            // Signing uses the request tokenSecret stored by the first step; the reply then
            // replaces token and tokenSecret with the access values.
            Request("access_token", new Dictionary<string, string> { { "oauth_token", token }, { "oauth_verifier", Verifier } });
        }

        /// <summary>
        /// 发送签名的POST请求，从应答中读取token和tokenSecret
        /// </summary>
        private void Request(string step, Dictionary<string, string> parameters)
        {
            string url = _server + "/" + step;
            parameters["oauth_consumer_key"] = _consumerKey;
            parameters["oauth_nonce"] = Guid.NewGuid().ToString("N");
            parameters["oauth_signature_method"] = "HMAC-SHA1";
            // Whole seconds since the Unix epoch, with the fraction cut off.
            parameters["oauth_timestamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            parameters["oauth_version"] = "1.0";
            // The signature base string is the method, the encoded URL, and the "k=v" pairs sorted
            // by key, joined by "&" and encoded again. oauth_signature is added only afterwards,
            // so it is not part of what is signed.
            string baseString = "POST&" + Encode(url) + "&" + Encode(string.Join("&",
                parameters.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => Encode(p.Key) + "=" + Encode(p.Value))));
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(_consumerSecret) + "&" + Encode(tokenSecret))))
            {
                // The Base64 HMAC-SHA1 of the base string is stored in the same dictionary, so it
                // is sent along with the other parameters.
                parameters["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            }
            using (WebClient client = new WebClient())
            {
                // Every parameter, including oauth_callback or oauth_verifier, goes into the
                // header as key="value"; the POST body is empty.
                client.Headers[HttpRequestHeader.Authorization] = "OAuth " + string.Join(", ", parameters.Select(p => Encode(p.Key) + "=\"" + Encode(p.Value) + "\""));
                // The reply is parsed as a query string, and a key missing from it sets the field
                // to null. A non-success HTTP status makes UploadString throw, which leaves token
                // and tokenSecret unchanged.
                NameValueCollection response = HttpUtility.ParseQueryString(client.UploadString(url, ""));
                token = response["oauth_token"];
                tokenSecret = response["oauth_token_secret"];
            }
        }

        /// <summary>
        /// RFC 3986 百分号编码
        /// </summary>
        private static string Encode(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                char c = (char)b;
                // Bytes are tested one at a time, so each byte of a non-ASCII character falls
                // outside these ranges and is escaped. For example, "é" becomes %C3%A9 and a space
                // becomes %20, always with uppercase hex digits.
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || "-._~".IndexOf(c) >= 0)
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }
    }
}
