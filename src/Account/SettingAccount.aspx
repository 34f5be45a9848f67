<%@ Page Language="C#" AutoEventWireup="true" CodeFile="SettingAccount.aspx.cs" Inherits="Account_SettingAccount" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
        <h2>设置账户</h2>
        <p>真实姓名：<asp:TextBox ID="txtRealName" runat="server" /></p>
        <p>支付宝账号：<asp:TextBox ID="txtAliPayAccount" runat="server" /></p>
        <p>身份证号：<asp:TextBox ID="txtIDNo" runat="server" /></p>
        <asp:Button ID="btnSaveSetting" runat="server" Text="保存" OnClick="btnSaveSetting_Click" />
    </form>
</body>
</html>
