<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TopupSuccess.aspx.cs" Inherits="Account_TopupSuccess" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
        <h2>充值成功</h2>
        <p><a href="DetailList.aspx">查看明细</a></p>
    </form>
</body>
</html>
