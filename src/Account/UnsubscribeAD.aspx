<%@ Page Language="C#" AutoEventWireup="true" CodeFile="UnsubscribeAD.aspx.cs" Inherits="Account_UnsubscribeAD" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
        <p>您已退订网站消息。</p>
    </form>
</body>
</html>
