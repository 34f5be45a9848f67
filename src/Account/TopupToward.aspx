<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TopupToward.aspx.cs" Inherits="Account_TopupToward" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
        <p>正在转到支付页面……</p>
    </form>
</body>
</html>
