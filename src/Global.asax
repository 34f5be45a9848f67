<%@ Application Language="C#" %>
<script runat="server">
    /// <summary>
    /// Mono wraps an HttpException thrown by a page (such as 404 record not found) in an HttpUnhandledException
    /// and answers 500; answer with the page's own status code, as ASP.NET does.
    /// </summary>
    void Application_Error(object sender, EventArgs e)
    {
        HttpException inner = Server.GetLastError().InnerException as HttpException;
        if (inner != null && inner.GetHttpCode() != 500)
        {
            Server.ClearError();
            Response.Clear();
            Response.StatusCode = inner.GetHttpCode();
            Response.Write(Server.HtmlEncode(inner.Message));
        }
    }
</script>
