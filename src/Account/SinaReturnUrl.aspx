<%@ Page Language="C#" AutoEventWireup="true" CodeFile="SinaReturnUrl.aspx.cs" Inherits="Account_SinaReturnUrl" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
        <p>新浪微博登录未完成。</p>
    </form>
</body>
</html>
