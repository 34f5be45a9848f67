<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Alipay_Return.aspx.cs" Inherits="Account_Alipay_Return" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
        <p>支付宝支付已返回。</p>
    </form>
</body>
</html>
