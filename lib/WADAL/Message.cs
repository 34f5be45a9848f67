/*
 * Reads and writes user messages. Every read builds on the Mine fragment, which joins the sender
 * and the project and keeps only messages the user sent or received. The caller then appends a
 * condition: Board or NotBoard picks the category, and ProjectId or ProposalId narrows the topic.
 * GetSummary groups messages into one row per topic, GetThread lists one topic, and GetLast
 * fetches a topic's newest message, which GetMyTargetUser uses to find the other party.
 */
using System;
using System.Data;
using static QuasaLia.WADAL.DbHelperMySQL;

namespace QuasaLia.WADAL.Users
{
    /// <summary>
    /// 消息数据访问
    /// </summary>
    public class Message
    {
        /// <summary>
        /// 用户收发的消息
        /// </summary>
        private const string Mine = " FROM Message m LEFT JOIN Users f ON f.UserID=m.`From` LEFT JOIN Project p ON p.ProjectID=m.ProjectId WHERE (m.`From`=@userId OR m.`To`=@userId) AND ";

        /// <summary>
        /// Board and NotBoard split messages by MsgCategory into board messages and all others.
        /// They are placed right after the trailing "AND " in Mine.
        /// </summary>
        private const string Board = "m.MsgCategory='提议留言板'";

        private const string NotBoard = "m.MsgCategory<>'提议留言板'";

        /// <summary>
        /// 按主题汇总：消息数、未读数、最后时间
        /// </summary>
        private DataTable GetSummary(int userId, string key, string where)
        {
            // key is pasted into the SQL as a column name, so callers pass only ProjectId or
            // ProposalId. UnreadCount adds 1 for each message sent to the user whose Status is not
            // the read value, so the user's own sent messages never count as unread. Topics are
            // ordered newest first.
            return QueryTable("SELECT m." + key + ", MAX(p.ProjectName) AS ProjectName, MAX(m.Title) AS Title, COUNT(*) AS MessageCount, "
                + "SUM(m.Status<>'已读' AND m.`To`=@userId) AS UnreadCount, MAX(m.CreatedTime) AS LastTime" + Mine + where
                + " GROUP BY m." + key + " ORDER BY LastTime DESC", new { userId });
        }

        /// <summary>
        /// 一个主题的全部消息
        /// </summary>
        private DataTable GetThread(int userId, int id, string where)
        {
            // Messages are listed oldest first, and MessageID breaks ties between equal times.
            // FromName comes from the LEFT JOIN and is null when the sender has no Users row.
            return QueryTable("SELECT m.*, f.NickName AS FromName" + Mine + where + " ORDER BY m.CreatedTime, m.MessageID", new { userId, id });
        }

        /// <summary>
        /// 主题中与用户相关的最后一条消息
        /// </summary>
        private QuasaLia.WAModel.Users.Message GetLast(int userId, int id, string where)
        {
            // Only m.* is selected, so the row maps onto the Message model. LIMIT 1 with
            // newest-first order gives the latest message, or null when the topic has none.
            return QueryModel<QuasaLia.WAModel.Users.Message>("SELECT m.*" + Mine + where + " ORDER BY m.CreatedTime DESC, m.MessageID DESC LIMIT 1", new { userId, id });
        }

        public DataTable GetFrontMyMessageList(int userId)
        {
            return GetSummary(userId, "ProjectId", Board);
        }

        public DataTable GetFrontProposalMessageList(int userId)
        {
            // Proposal topics are non-board messages with a ProposalId. Project topics, in the
            // next method, are non-board messages with only a ProjectId, so the two lists never
            // overlap.
            return GetSummary(userId, "ProposalId", NotBoard + " AND m.ProposalId IS NOT NULL");
        }

        public DataTable GetFrontProjectMessageList(int userId)
        {
            return GetSummary(userId, "ProjectId", NotBoard + " AND m.ProposalId IS NULL AND m.ProjectId IS NOT NULL");
        }

        public DataTable GetFrontMyMessage(int userId, int projectId)
        {
            return GetThread(userId, projectId, Board + " AND m.ProjectId=@id");
        }

        public DataTable GetFrontProjectMessage(int userId, int projectId)
        {
            return GetThread(userId, projectId, NotBoard + " AND m.ProposalId IS NULL AND m.ProjectId=@id");
        }

        public DataTable GetFrontProposalMessage(int userId, int proposalId)
        {
            return GetThread(userId, proposalId, NotBoard + " AND m.ProposalId=@id");
        }

        public QuasaLia.WAModel.Users.Message GetLastFrontUserProposalMessage(int userId, int proposalId)
        {
            // There is no category filter here, so both board and other messages on the proposal
            // count.
            return GetLast(userId, proposalId, "m.ProposalId=@id");
        }

        /// <summary>
        /// Takes projectId before userId, the reverse order of the other methods in this class.
        /// </summary>
        public QuasaLia.WAModel.Users.Message GetLastFrontUserProjectMessage(int projectId, int userId)
        {
            return GetLast(userId, projectId, NotBoard + " AND m.ProposalId IS NULL AND m.ProjectId=@id");
        }

        /// <summary>
        /// 用户在项目上最后一条消息的对方用户ID，没有时为0
        /// </summary>
        public int GetMyTargetUser(int userId, int projectId)
        {
            // Messages of any category on the project count here.
            QuasaLia.WAModel.Users.Message last = GetLast(userId, projectId, "m.ProjectId=@id");
            if (last == null)
            {
                return 0;
            }
            // With userId 7, a last message From 7 To 12 gives 12, and one From 12 To 7 also gives
            // 12.
            return last.From == userId ? last.To.Value : last.From.Value;
        }

        public QuasaLia.WAModel.Users.Message GetModel(int messageId)
        {
            return QueryModel<QuasaLia.WAModel.Users.Message>("SELECT * FROM Message WHERE MessageID=@messageId", new { messageId });
        }

        public void Add(QuasaLia.WAModel.Users.Message model)
        {
            // From and To are backtick-quoted because they are MySQL keywords; MessageID is not
            // inserted.
            ExecuteSql("INSERT INTO Message (`From`, `To`, Title, Content, MsgCategory, ProjectId, ProposalId, Status, CreatedBy, CreatedTime) "
                + "VALUES (@From, @To, @Title, @Content, @MsgCategory, @ProjectId, @ProposalId, @Status, @CreatedBy, @CreatedTime)", model);
        }

        public void Update(QuasaLia.WAModel.Users.Message model)
        {
            // Overwrites every listed column of the row with that MessageID, so the model should
            // be fully loaded first.
            ExecuteSql("UPDATE Message SET `From`=@From, `To`=@To, Title=@Title, Content=@Content, MsgCategory=@MsgCategory, ProjectId=@ProjectId, "
                + "ProposalId=@ProposalId, Status=@Status, CreatedBy=@CreatedBy, CreatedTime=@CreatedTime WHERE MessageID=@MessageID", model);
        }
    }
}
