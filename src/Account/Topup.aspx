<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Topup.aspx.cs" Inherits="Topup" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <h2>充值</h2>
    <form method="post" action="TopupToward.aspx" id="topup">
        <p>充值金额：<input type="text" name="hidMoney" /> 元 <input type="submit" value="去充值" /></p>
    </form>
    <form id="form1" runat="server">
        <asp:Button ID="btnPay" runat="server" Text="已完成充值" OnClick="btnPay_Click" />
    </form>
</body>
</html>
