<%@ Page Language="C#" AutoEventWireup="true" CodeFile="MultipleMessageSingle.aspx.cs" Inherits="Account_Message" %>
<%@ Import Namespace="System.Data" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
        <h2><asp:Label ID="lblApplicationType" runat="server" Text="留言" /> <%= Server.HtmlEncode(Category ?? "") %></h2>
        <p><a href="MessageList.aspx">返回消息列表</a>（<%= Server.HtmlEncode(UserInfo.NickName) %>）</p>
<% foreach (DataRow row in MessageList.Rows) { %>
        <div class="message">
            <p><b><%= Server.HtmlEncode(row["FromName"].ToString()) %></b> <%= row["CreatedTime"] %></p>
            <div><%= row["Content"] %></div>
        </div>
<% } %>
        <p><asp:TextBox ID="txtReply" runat="server" TextMode="MultiLine" Rows="4" Columns="60" />
            <asp:RequiredFieldValidator ID="rqvReply" runat="server" ControlToValidate="txtReply" ErrorMessage="请输入回复内容" /></p>
        <p><asp:Label ID="lblMsg" runat="server" ForeColor="Red" /></p>
        <asp:Button ID="btnSubmit" runat="server" Text="回复" OnClick="btnSubmit_Click" />
    </form>
</body>
</html>
