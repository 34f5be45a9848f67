<%@ Page Language="C#" AutoEventWireup="true" CodeFile="DetailList.aspx.cs" Inherits="Account_DetailList" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
</head>
<body>
    <form id="form1" runat="server">
        <h2>账户明细</h2>
        <asp:GridView ID="gvUserTransactionList" runat="server" AutoGenerateColumns="false" EmptyDataText="暂无记录">
            <Columns>
                <asp:BoundField DataField="CreateTime" HeaderText="时间" />
                <asp:BoundField DataField="ProjectName" HeaderText="项目" />
                <asp:BoundField DataField="TransactionType" HeaderText="类型" />
                <asp:BoundField DataField="Amount" HeaderText="金额" />
                <asp:BoundField DataField="TransactionStatus" HeaderText="状态" />
                <asp:BoundField DataField="Remark" HeaderText="备注" />
            </Columns>
        </asp:GridView>
    </form>
</body>
</html>
