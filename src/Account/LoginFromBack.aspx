<%@ Page Language="C#" AutoEventWireup="true" CodeFile="LoginFromBack.aspx.cs" Inherits="Account_LoginFromBack" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
        <h2>支持项目前请先注册</h2>
        <p>项目：<asp:Label ID="lblProjectName" runat="server" /></p>
        <p>类别：<asp:Label ID="lblProjectCategoryDesc" runat="server" /></p>
        <p>地点：<asp:Label ID="lblProjectAddr" runat="server" /></p>
        <p>发起人：<asp:Label ID="lblProjectOwner" runat="server" /></p>
        <p>用户名：<asp:TextBox ID="txtDisName" runat="server" /></p>
        <p>邮箱：<asp:TextBox ID="txtEmail" runat="server" /></p>
        <p>密码：<asp:TextBox ID="txtPwd" runat="server" TextMode="Password" /></p>
        <p>确认密码：<asp:TextBox ID="txtConfirmPwd" runat="server" TextMode="Password" /></p>
        <p>验证码：<asp:TextBox ID="txtValidCode" runat="server" /> <img src="ValidCode.ashx" alt="验证码" /></p>
        <p><asp:Label ID="lblRegMsg" runat="server" Visible="false" ForeColor="Red" /></p>
        <asp:HiddenField ID="hidUrl" runat="server" />
        <asp:Button ID="btnRegist" runat="server" Text="注册" OnClick="btnRegist_Click" />
    </form>
</body>
</html>
