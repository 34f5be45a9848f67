<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Refund.aspx.cs" Inherits="Account_Refund" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
        <asp:Panel ID="pnlRefundApplication" runat="server">
            <h2>申请退回</h2>
            <p>金额：<asp:TextBox ID="txtMoney" runat="server" /> 元</p>
            <p>支付宝账号：<asp:TextBox ID="txtAlipay" runat="server" /></p>
            <asp:Button ID="btnReturnMoney" runat="server" Text="申请退回" OnClick="btnReturnMoney_Click" />
        </asp:Panel>
        <asp:Panel ID="pnlRefundResult" runat="server" Visible="false">
            <h2>等待审核</h2>
            <p>退回 <asp:Label ID="lblMoney" runat="server" /> 元到支付宝账号 <asp:Label ID="lblAlipay" runat="server" />。</p>
        </asp:Panel>
    </form>
</body>
</html>
