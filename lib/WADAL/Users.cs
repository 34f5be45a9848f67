/*
 * Data access for users, their links, transactions and password resets. The User insert and update
 * share the Columns list, so both write the same fields from a WAModel.Users.User.
 * GetTargetMessageUser combines Message.GetMyTargetUser with GetModel. The other classes run
 * single statements, binding ids as parameters or pasting strWhere after WHERE.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static QuasaLia.WADAL.DbHelperMySQL;

namespace QuasaLia.WADAL.Users
{
    /// <summary>
    /// 用户数据访问
    /// </summary>
    public class User
    {
        private const string Columns = "NickName=@NickName, Email=@Email, ContactEmail=@ContactEmail, Password=@Password, RegisterTime=@RegisterTime, "
            + "HomepageAddress=@HomepageAddress, HomepageAddressEdited=@HomepageAddressEdited, CommentStataus=@CommentStataus, MessageStatus=@MessageStatus, "
            + "ADReceiver=@ADReceiver, RealName=@RealName, AlipayAccountNumber=@AlipayAccountNumber, IDNumber=@IDNumber, PersonalIntroduce=@PersonalIntroduce, "
            + "Address=@Address, Photo=@Photo, SinaWeiboShow=@SinaWeiboShow, Balance=@Balance";

        public bool NickNameExist(string nickName)
        {
            // COUNT(*) comes back as a number that Convert.ToInt32 turns into an int; any match,
            // duplicates included, gives true.
            return Convert.ToInt32(GetSingle("SELECT COUNT(*) FROM Users WHERE NickName=@nickName", new { nickName })) > 0;
        }

        public bool EmailExist(string email)
        {
            // Loads the full user row just to test whether one exists.
            return GetUserByEmail(email) != null;
        }

        /// <summary>
        /// 新增用户，返回UserID
        /// </summary>
        public int Add(QuasaLia.WAModel.Users.User model)
        {
            // A missing introduction is stored as an empty string rather than NULL.
            if (model.PersonalIntroduce == null)
            {
                model.PersonalIntroduce = "";
            }
            // Both statements run on one command, and GetSingle returns the LAST_INSERT_ID value
            // from the SELECT, which is the new UserID.
            return Convert.ToInt32(GetSingle("INSERT INTO Users SET " + Columns + "; SELECT LAST_INSERT_ID();", model));
        }

        public bool Update(QuasaLia.WAModel.Users.User model)
        {
            // Returns true when at least one row is reported as affected, and false when no user
            // has that UserID.
            return ExecuteSql("UPDATE Users SET " + Columns + " WHERE UserID=@UserID", model) > 0;
        }

        public QuasaLia.WAModel.Users.User GetModel(int userId)
        {
            return QueryModel<QuasaLia.WAModel.Users.User>("SELECT * FROM Users WHERE UserID=@userId", new { userId });
        }

        public QuasaLia.WAModel.Users.User GetUserByEmail(string email)
        {
            return QueryModel<QuasaLia.WAModel.Users.User>("SELECT * FROM Users WHERE Email=@email", new { email });
        }

        /// <summary>
        /// 用户在项目消息中最近一条消息的对方用户
        /// </summary>
        public QuasaLia.WAModel.Users.User GetTargetMessageUser(int userId, int projectId)
        {
            // When the user has no message on the project, GetMyTargetUser returns 0 and the
            // lookup is made for UserID 0.
            return GetModel(new Message().GetMyTargetUser(userId, projectId));
        }

        /// <summary>
        /// 使用该个性化域名的用户昵称
        /// </summary>
        public string GetUserNameByHomepageAddress(string homepageAddress)
        {
            // Returns null when no user has that address.
            return GetSingle("SELECT NickName FROM Users WHERE HomepageAddress=@homepageAddress", new { homepageAddress }) as string;
        }

        public void DeletePhoto(int userId)
        {
            // Clears only the Photo column; the rest of the row is kept.
            ExecuteSql("UPDATE Users SET Photo=NULL WHERE UserID=@userId", new { userId });
        }
    }

    /// <summary>
    /// 用户网址数据访问
    /// </summary>
    public class UserWebURL
    {
        public DataSet GetList(string strWhere)
        {
            // strWhere must be a complete SQL condition such as "UserID=5"; it goes straight after
            // WHERE.
            return Query("SELECT * FROM UserWebURL WHERE " + strWhere);
        }

        public void Add(QuasaLia.WAModel.Users.UserWebURL model)
        {
            // ID is not inserted.
            ExecuteSql("INSERT INTO UserWebURL (UserID, URL, Name) VALUES (@UserID, @URL, @Name)", model);
        }

        public void Delete(int id)
        {
            ExecuteSql("DELETE FROM UserWebURL WHERE ID=@id", new { id });
        }
    }

    /// <summary>
    /// 资金流水数据访问
    /// </summary>
    public class UserTransaction
    {
        public DataSet GetList(string strWhere)
        {
            // Newest first by CreateTime. GetModelList below uses the same strWhere rule but no
            // ordering.
            return Query("SELECT * FROM UserTransaction WHERE " + strWhere + " ORDER BY CreateTime DESC");
        }

        public List<QuasaLia.WAModel.Users.UserTransaction> GetModelList(string strWhere)
        {
            return QueryModelList<QuasaLia.WAModel.Users.UserTransaction>("SELECT * FROM UserTransaction WHERE " + strWhere);
        }

        public QuasaLia.WAModel.Users.UserTransaction GetModel(string transactionId)
        {
            // TransactionID is a string key and is matched exactly.
            return QueryModel<QuasaLia.WAModel.Users.UserTransaction>("SELECT * FROM UserTransaction WHERE TransactionID=@transactionId", new { transactionId });
        }

        public void Add(QuasaLia.WAModel.Users.UserTransaction model)
        {
            ExecuteSql("INSERT INTO UserTransaction (TransactionID, UserID, ProjectID, ProjectName, Amount, TransactionCategory, TransactionType, TransactionStatus, CreatedBy, CreateTime, Remark) "
                + "VALUES (@TransactionID, @UserID, @ProjectID, @ProjectName, @Amount, @TransactionCategory, @TransactionType, @TransactionStatus, @CreatedBy, @CreateTime, @Remark)", model);
        }
    }

    /// <summary>
    /// 找回密码数据访问
    /// </summary>
    public class PasswordReset
    {
        public QuasaLia.WAModel.Users.PasswordReset GetModel(string key)
        {
            // Returns null when no row has that ResetKey.
            return QueryModel<QuasaLia.WAModel.Users.PasswordReset>("SELECT * FROM PasswordReset WHERE ResetKey=@key", new { key });
        }

        public void Update(QuasaLia.WAModel.Users.PasswordReset model)
        {
            // Keyed by ResetKey, which itself is never changed here.
            ExecuteSql("UPDATE PasswordReset SET ResetEmail=@ResetEmail, ApplyDate=@ApplyDate, IsExpired=@IsExpired WHERE ResetKey=@ResetKey", model);
        }
    }
}
