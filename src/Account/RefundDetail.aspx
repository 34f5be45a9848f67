<%@ Page Language="C#" AutoEventWireup="true" CodeFile="RefundDetail.aspx.cs" Inherits="Account_RefundDetail" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
        <h2>退款说明</h2>
        <p>退款申请审核通过后，款项将退回到您填写的支付宝账号。</p>
    </form>
</body>
</html>
