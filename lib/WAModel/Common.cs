/*
 * Plain record for a news subscription, whose property names are the @ placeholders that
 * SubscribeAD.Add binds, plus a one-member status enum.
 */
using System;

namespace QuasaLia.WAModel.Common
{
    /// <summary>
    /// 订阅网站消息
    /// </summary>
    [Serializable]
    public class SubscribeAD
    {
        public string Email { get; set; }
        public string Status { get; set; }
        public DateTime CreateTime { get; set; }
    }
}

namespace QuasaLia.WAModel.Management
{
    public enum SubscribeStatus { Normal }
}
