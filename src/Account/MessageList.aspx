<%@ Page Language="C#" AutoEventWireup="true" CodeFile="MessageList.aspx.cs" Inherits="MessageList" %>
<%@ Import Namespace="System.Data" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
        <h2><%= Server.HtmlEncode(UserInfo.NickName) %> 的消息</h2>
        <h3>我的消息</h3>
        <ul>
<% foreach (DataRow row in MyMessageList.Rows) { %>
            <li><a href="MultipleMessageSingle.aspx?prj=<%= row["ProjectId"] %>&amp;category=提议留言板"><%= Server.HtmlEncode(row["ProjectName"].ToString()) %></a>
                共<%= row["MessageCount"] %>条，未读<%= row["UnreadCount"] %>条</li>
<% } %>
        </ul>
        <h3>提议消息</h3>
        <ul>
<% foreach (DataRow row in ProposalMessageList.Rows) { %>
            <li><a href="MultipleMessageSingle.aspx?proposal=<%= row["ProposalId"] %>"><%= Server.HtmlEncode(row["Title"].ToString()) %></a>
                共<%= row["MessageCount"] %>条，未读<%= row["UnreadCount"] %>条</li>
<% } %>
        </ul>
        <h3>项目消息</h3>
        <ul>
<% foreach (DataRow row in ProjectMessageList.Rows) { var target = GetTargetUserInfo(row["ProjectId"]); %>
            <li><a href="MultipleMessageSingle.aspx?prj=<%= row["ProjectId"] %>"><%= Server.HtmlEncode(row["ProjectName"].ToString()) %></a>
                对方：<%= target == null ? "" : Server.HtmlEncode(target.NickName) %>，共<%= row["MessageCount"] %>条，未读<%= row["UnreadCount"] %>条</li>
<% } %>
        </ul>
    </form>
</body>
</html>
