/*
 * Data access for projects, backings, creation codes, comments and notice subscriptions. Each
 * method issues one statement through DbHelperMySQL, except UpdateProjectNoticeSubscribe, which
 * issues a sequence. Methods taking strWhere paste it after WHERE as raw SQL, while the others
 * bind ids as parameters. Rows map onto WAModel.Projects types by column name.
 */
using System.Collections.Generic;
using System.Data;
using static QuasaLia.WADAL.DbHelperMySQL;

namespace QuasaLia.WADAL.Projects
{
    /// <summary>
    /// 项目数据访问
    /// </summary>
    public class Project
    {
        public QuasaLia.WAModel.Projects.Project GetModel(int projectId)
        {
            return QueryModel<QuasaLia.WAModel.Projects.Project>("SELECT * FROM Project WHERE ProjectID=@projectId", new { projectId });
        }

        public List<QuasaLia.WAModel.Projects.Project> GetModelList(string strWhere)
        {
            // strWhere must be a complete condition such as "UserID=5"; an empty string leaves a
            // bare WHERE and the query fails.
            return QueryModelList<QuasaLia.WAModel.Projects.Project>("SELECT * FROM Project WHERE " + strWhere);
        }

        public void Update(QuasaLia.WAModel.Projects.Project model)
        {
            // Writes the five listed columns from the model, keyed by ProjectID; other columns of
            // the row keep their values.
            ExecuteSql("UPDATE Project SET UserID=@UserID, ProjectName=@ProjectName, Status=@Status, CityCode=@CityCode, CategoryDesc=@CategoryDesc WHERE ProjectID=@ProjectID", model);
        }

        /// <summary>
        /// 用户发起的项目
        /// </summary>
        public DataTable QueryProjectListByUser(int userId)
        {
            // Projects are ordered by highest ProjectID first.
            return QueryTable("SELECT ProjectID, ProjectName, CategoryDesc, Status FROM Project WHERE UserID=@userId ORDER BY ProjectID DESC", new { userId });
        }

        /// <summary>
        /// 用户支持过的项目及是否订阅其通知（IsSubscribe为'true'或'false'）
        /// </summary>
        public DataTable GetProjectSubscribe(int userId)
        {
            // Returns one row per project the user has backed, even with several ProjectBack rows,
            // because of the IN test. IsSubscribe is the string 'true' or 'false', not a boolean,
            // depending on whether a ProjectNoticeSubscribe row exists for that user and project.
            return QueryTable("SELECT p.ProjectID AS BackProjectId, p.ProjectName, IF(EXISTS(SELECT 1 FROM ProjectNoticeSubscribe s WHERE s.ProjectID=p.ProjectID AND s.UserID=@userId), 'true', 'false') AS IsSubscribe "
                + "FROM Project p WHERE p.ProjectID IN (SELECT ProjectID FROM ProjectBack WHERE UserID=@userId) ORDER BY p.ProjectID", new { userId });
        }
    }

    /// <summary>
    /// 项目创建码数据访问
    /// </summary>
    public class ProjectCreationCode
    {
        public DataSet GetList(string strWhere)
        {
            // Returns the whole DataSet; strWhere follows the same rule as in
            // Project.GetModelList.
            return Query("SELECT * FROM ProjectCreationCode WHERE " + strWhere);
        }
    }

    /// <summary>
    /// 项目支持数据访问
    /// </summary>
    public class ProjectBack
    {
        public QuasaLia.WAModel.Projects.ProjectBack GetModel(int backId)
        {
            return QueryModel<QuasaLia.WAModel.Projects.ProjectBack>("SELECT * FROM ProjectBack WHERE BackID=@backId", new { backId });
        }

        public List<QuasaLia.WAModel.Projects.ProjectBack> GetModelList(string strWhere)
        {
            return QueryModelList<QuasaLia.WAModel.Projects.ProjectBack>("SELECT * FROM ProjectBack WHERE " + strWhere);
        }

        public void Update(QuasaLia.WAModel.Projects.ProjectBack model)
        {
            // Nullable model properties that are null, such as Amount, are written as NULL.
            ExecuteSql("UPDATE ProjectBack SET ProjectID=@ProjectID, UserID=@UserID, Amount=@Amount, Status=@Status WHERE BackID=@BackID", model);
        }

        /// <summary>
        /// 用户的支持列表
        /// </summary>
        public DataTable GetBackListByUser(int userId)
        {
            // Uses an inner join, so backings whose project row is missing are not listed. Newest
            // BackID comes first.
            return QueryTable("SELECT b.BackID, b.ProjectID, p.ProjectName, b.Amount, b.Status FROM ProjectBack b JOIN Project p ON p.ProjectID=b.ProjectID WHERE b.UserID=@userId ORDER BY b.BackID DESC", new { userId });
        }
    }

    /// <summary>
    /// 项目通知订阅数据访问
    /// </summary>
    public class ProjectNoticeSubscribe
    {
        /// <summary>
        /// 用户只订阅projectIds中的项目
        /// </summary>
        public void UpdateProjectNoticeSubscribe(string[] projectIds, int userId)
        {
            // Replaces the user's whole subscription set. Every existing row is deleted first, so
            // an empty projectIds leaves the user subscribed to nothing.
            ExecuteSql("DELETE FROM ProjectNoticeSubscribe WHERE UserID=@userId", new { userId });
            foreach (string projectId in projectIds)
            {
                // Each statement runs on its own connection with no transaction. If int.Parse
                // throws on a non-numeric id, the delete and the inserts before it remain.
                // Repeated ids give repeated inserts.
                ExecuteSql("INSERT INTO ProjectNoticeSubscribe (UserID, ProjectID) VALUES (@userId, @projectId)", new { userId, projectId = int.Parse(projectId) });
            }
        }
    }

    /// <summary>
    /// 项目评论数据访问
    /// </summary>
    public class ProjectComments
    {
        public DataSet GetList(string strWhere)
        {
            // The alias "comment" lets strWhere refer to columns as comment.Column.
            return Query("SELECT comment.* FROM ProjectComments comment WHERE " + strWhere);
        }

        public QuasaLia.WAModel.Projects.ProjectComments GetModel(int commentId)
        {
            return QueryModel<QuasaLia.WAModel.Projects.ProjectComments>("SELECT * FROM ProjectComments WHERE CommentID=@commentId", new { commentId });
        }

        public void Update(QuasaLia.WAModel.Projects.ProjectComments model)
        {
            // Only UserID and NickName are written, keyed by CommentID.
            ExecuteSql("UPDATE ProjectComments SET UserID=@UserID, NickName=@NickName WHERE CommentID=@CommentID", model);
        }
    }

    /// <summary>
    /// 项目动态评论数据访问
    /// </summary>
    public class UpdateComments
    {
        public DataSet GetList(string strWhere)
        {
            return Query("SELECT u.* FROM UpdateComments u WHERE " + strWhere);
        }

        public QuasaLia.WAModel.Projects.UpdateComments GetModel(int commentId)
        {
            return QueryModel<QuasaLia.WAModel.Projects.UpdateComments>("SELECT * FROM UpdateComments WHERE CommentID=@commentId", new { commentId });
        }

        public void Update(QuasaLia.WAModel.Projects.UpdateComments model)
        {
            // Only UserID and UserNickName are written, keyed by CommentID.
            ExecuteSql("UPDATE UpdateComments SET UserID=@UserID, UserNickName=@UserNickName WHERE CommentID=@CommentID", model);
        }
    }
}
