<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Settings.aspx.cs" Inherits="Account_Settings" ValidateRequest="false" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <p>
        <a href="?tab=basic">基本设置</a> | <a href="?tab=account">账号设置</a> | <a href="?tab=notice">通知设置</a> |
        <a href="?tab=projectlist">发起的项目</a> | <a href="?tab=backlist">支持的项目</a>
    </p>
    <form id="form1" runat="server" enctype="multipart/form-data">
<% if (CurrentTab == "basic") { %>
        <h2>基本设置</h2>
        <p>昵称：<asp:TextBox ID="txtNickName" runat="server" /></p>
        <p>个人介绍：<asp:TextBox ID="txtDescription" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></p>
        <p>地址：<asp:TextBox ID="txtAddress" runat="server" /></p>
        <p>个性化域名：<asp:TextBox ID="txtDomain" runat="server" />
            <asp:CustomValidator ID="cvDomain" runat="server" ControlToValidate="txtDomain" ValidateEmptyText="true" OnServerValidate="cvDomain_ServerValidate" /></p>
        <asp:Button ID="btnBasic" runat="server" Text="确定" OnClick="btnBasic_Click" />
        <h3>我的网址</h3>
        <asp:Repeater ID="repWebList" runat="server" OnItemCommand="repWebList_ItemCommand">
            <ItemTemplate>
                <p><a href="<%# Eval("URL") %>"><%# Eval("Name") %></a>
                    <asp:LinkButton ID="lbtnDel" runat="server" CommandName="del" CommandArgument='<%# Eval("ID") %>' Text="删除" CausesValidation="false" /></p>
            </ItemTemplate>
        </asp:Repeater>
        <p>网址：<asp:TextBox ID="txtWebSite" runat="server" />
            <asp:LinkButton ID="lbtnAddUrl" runat="server" Text="添加" OnClick="lbtnAddUrl_Click" CausesValidation="false" /></p>
        <h3>头像</h3>
        <p><asp:Image ID="imgPhoto" runat="server" Width="220" Height="220" />
            <asp:Button ID="btnDelPho" runat="server" Text="删除头像" OnClick="btnDelPho_Click" CausesValidation="false" /></p>
        <p><asp:FileUpload ID="fuPhoto" runat="server" />
            <asp:Button ID="btnUploadPhoto" runat="server" Text="上传" OnClick="btnUploadPhoto_Click" CausesValidation="false" /></p>
<% } else if (CurrentTab == "account") { %>
        <h2>账号设置</h2>
        <p>登录名：<%= Server.HtmlEncode(UserLoginName) %></p>
        <p>联系邮箱：<asp:TextBox ID="txtCtEmail" runat="server" /></p>
        <p>新浪微博秀：<asp:TextBox ID="txtWeiboShow" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /></p>
        <p>当前密码：<asp:TextBox ID="txtCurPwd" runat="server" TextMode="Password" /></p>
        <p>新密码：<asp:TextBox ID="txtNewPwd" runat="server" TextMode="Password" /></p>
        <p>确认新密码：<asp:TextBox ID="txtConfirm" runat="server" TextMode="Password" /></p>
        <p><asp:Label ID="lblAccountMsg" runat="server" ForeColor="Red" /></p>
        <asp:Button ID="btnAccount" runat="server" Text="确定" OnClick="btnAccount_Click" CausesValidation="false" />
<% } else if (CurrentTab == "notice") { %>
        <h2>通知设置</h2>
        <p>接收以下项目的动态通知：</p>
        <asp:CheckBoxList ID="cblList" runat="server" DataTextField="ProjectName" DataValueField="BackProjectId" />
        <p><asp:CheckBox ID="chbReceiveNews" runat="server" Text="接收网站新消息" /></p>
        <asp:Button ID="btnSubscribe" runat="server" Text="确定" OnClick="btnSubscribe_Click" CausesValidation="false" />
<% } else if (CurrentTab == "projectlist") { %>
        <h2>发起的项目（<%= ProjectCount %>）</h2>
        <p><asp:HyperLink ID="hylCreate" runat="server" NavigateUrl="~/Project/CreateProject.aspx" Text="发起项目" /></p>
        <asp:GridView ID="gvProjectList" runat="server" AutoGenerateColumns="false" DataKeyNames="ProjectID" OnRowDataBound="gvProjectList_RowDataBound" EmptyDataText="还没有发起项目">
            <Columns>
                <asp:BoundField DataField="ProjectName" HeaderText="项目" />
                <asp:BoundField DataField="Status" HeaderText="状态" />
                <asp:TemplateField HeaderText="操作">
                    <ItemTemplate>
                        <asp:HyperLink ID="hylEditProject" runat="server" Text="编辑" />
                        <asp:HyperLink ID="hylUpdateProject" runat="server" Text="更新" />
                        <asp:HyperLink ID="hylMaintainProject" runat="server" Text="维护" />
                        <asp:LinkButton ID="lbtnCancelProject" runat="server" Text="取消项目" CausesValidation="false" />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
        <h3>取消项目：<asp:Label ID="lblProjectNameForCancel" runat="server" /></h3>
        <asp:HiddenField ID="hdRunningProjectID" runat="server" />
        <p>给支持者的留言：<asp:TextBox ID="txtMessageContent" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /></p>
        <asp:Button ID="btnCancelProject" runat="server" Text="确定取消" OnClick="btnCancelProject_Click" CausesValidation="false" />
<% } else if (CurrentTab == "backlist") { %>
        <h2>支持的项目（<%= BackCount %>）</h2>
        <asp:GridView ID="gvBackList" runat="server" AutoGenerateColumns="false" DataKeyNames="BackID" OnRowDataBound="gvBackList_RowDataBound" EmptyDataText="还没有支持项目">
            <Columns>
                <asp:BoundField DataField="ProjectName" HeaderText="项目" />
                <asp:BoundField DataField="Amount" HeaderText="金额" />
                <asp:BoundField DataField="Status" HeaderText="状态" />
                <asp:TemplateField HeaderText="操作">
                    <ItemTemplate><asp:HyperLink ID="hylManageBack" runat="server" CssClass="manage" /></ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
<% } %>
    </form>
</body>
</html>
