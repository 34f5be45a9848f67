/*
 * Plain records for users, their links, transactions, messages and password resets, plus enums.
 * Each property name equals a column name and a @Name placeholder used by the WADAL.Users classes,
 * so renaming a property breaks both the row mapping and the parameter binding.
 */
using System;

namespace QuasaLia.WAModel.Users
{
    /// <summary>
    /// 用户
    /// </summary>
    [Serializable]
    public class User
    {
        public int UserID { get; set; }
        public string NickName { get; set; }
        public string Email { get; set; }
        public string ContactEmail { get; set; }
        public string Password { get; set; }
        public DateTime RegisterTime { get; set; }
        public string HomepageAddress { get; set; }
        public bool? HomepageAddressEdited { get; set; }
        /// <summary>
        /// Spelled CommentStataus to match the Columns placeholder in the User data access class
        /// and the column read back into it.
        /// </summary>
        public bool CommentStataus { get; set; }
        public bool MessageStatus { get; set; }
        public bool ADReceiver { get; set; }
        public string RealName { get; set; }
        public string AlipayAccountNumber { get; set; }
        public string IDNumber { get; set; }
        public string PersonalIntroduce { get; set; }
        public string Address { get; set; }
        public string Photo { get; set; }
        public string SinaWeiboShow { get; set; }
        public decimal Balance { get; set; }
    }

    /// <summary>
    /// 用户的网址
    /// </summary>
    [Serializable]
    public class UserWebURL
    {
        public int ID { get; set; }
        public int UserID { get; set; }
        public string URL { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// 资金流水
    /// </summary>
    [Serializable]
    public class UserTransaction
    {
        public string TransactionID { get; set; }
        public int UserID { get; set; }
        public int? ProjectID { get; set; }
        public string ProjectName { get; set; }
        public decimal? Amount { get; set; }
        public string TransactionCategory { get; set; }
        public string TransactionType { get; set; }
        public string TransactionStatus { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreateTime { get; set; }
        public string Remark { get; set; }
    }

    /// <summary>
    /// 消息
    /// </summary>
    [Serializable]
    public class Message
    {
        public int MessageID { get; set; }
        /// <summary>
        /// From and To are nullable, so a NULL sender or recipient maps to null; GetMyTargetUser
        /// reads their .Value.
        /// </summary>
        public int? From { get; set; }
        public int? To { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string MsgCategory { get; set; }
        public int? ProjectId { get; set; }
        public int? ProposalId { get; set; }
        public string Status { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
    }

    /// <summary>
    /// 找回密码
    /// </summary>
    [Serializable]
    public class PasswordReset
    {
        public string ResetKey { get; set; }
        public string ResetEmail { get; set; }
        public DateTime? ApplyDate { get; set; }
        /// <summary>
        /// Null when the column is NULL, which is not the same as false.
        /// </summary>
        public bool? IsExpired { get; set; }
    }

    public enum UserTransactionCategory { Charge, Project, ProjectManagement }

    public enum UserTransactionType { Refund, ProjectPay, ProjectManagementRefund, ProjectManagementWithdraw }

    public enum UserTransactionStatus { Checking, Success }

    /// <summary>
    /// The first member's name is the same text as the MsgCategory value the Board filter matches.
    /// </summary>
    public enum MessageCategory { 提议留言板, 系统留言, Message }

    /// <summary>
    /// The first member's name is the same text as the Status value GetSummary treats as read.
    /// </summary>
    public enum MessageStatus { 已读, 未读, Sent }
}
