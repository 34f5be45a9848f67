<%@ Page Language="C#" AutoEventWireup="true" CodeFile="ResetPassword.aspx.cs" Inherits="Account_ResetPassword" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
        <h2>重设密码</h2>
        <asp:Panel ID="panMessage" runat="server" Visible="false">
            <p><asp:Literal ID="litMessage" runat="server" /></p>
        </asp:Panel>
        <asp:Panel ID="panResetForm" runat="server">
            <p>新密码：<asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtPassword" ErrorMessage="请输入新密码" />
                <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="txtPassword" ValidationExpression="^.{6,20}$" ErrorMessage="密码长度应为6~20位" /></p>
            <p>确认密码：<asp:TextBox ID="txtPwdConfirm" runat="server" TextMode="Password" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtPwdConfirm" ErrorMessage="请再次输入新密码" />
                <asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="txtPwdConfirm" ControlToCompare="txtPassword" ErrorMessage="两次输入的密码不一致" /></p>
            <asp:Button ID="btnSubmit" runat="server" Text="确定" OnClick="btnSubmit_Click" />
        </asp:Panel>
        <asp:Panel ID="panRedirect" runat="server" Visible="false">
            <p>密码已修改，请<a href="Login.aspx">重新登录</a>。</p>
        </asp:Panel>
    </form>
</body>
</html>
