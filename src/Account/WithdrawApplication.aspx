<%@ Page Language="C#" AutoEventWireup="true" CodeFile="WithdrawApplication.aspx.cs" Inherits="Account_WithdrawApplication" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
<% if (Request["ACTION"] == "RESULT") { %>
        <h2>等待审核</h2>
        <p>提款 <asp:Label ID="lblAmount" runat="server" /> 元到支付宝账号 <asp:Label ID="lblAliPayAccount2" runat="server" />。</p>
<% } else { %>
        <h2>提款</h2>
        <p>项目：<asp:DropDownList ID="ddlProject" runat="server" /></p>
        <p>金额：<asp:TextBox ID="txtWithDrawAmount" runat="server" /> 元</p>
        <p>支付宝账号：<asp:Label ID="lblAliPayAccount" runat="server" /></p>
        <asp:Button ID="btnSubmitApplication" runat="server" Text="提交申请" OnClick="btnSubmitApplication_Click" />
<% } %>
    </form>
</body>
</html>
