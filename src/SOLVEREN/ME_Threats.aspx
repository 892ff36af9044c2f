<%@ Page Language="C#" AutoEventWireup="true" Inherits="com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN.ME_Threats" %>
<!DOCTYPE html>
<html>
<head>
    <title>Threats</title>
    <script src="solveren.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div>
            <button type="button" onclick="callPage('refreshThreatData', {}, reloadIf('1'))">Refresh</button>
            <span id="result"></span>
        </div>
        <asp:GridView ID="gv_threats" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnSorting="gv_threats_Sorting">
            <Columns>
                <asp:BoundField DataField="statusIcon" HtmlEncode="false" />
                <asp:BoundField DataField="displayName" HeaderText="displayName" SortExpression="displayName" />
                <asp:BoundField DataField="clientName" HeaderText="clientName" SortExpression="clientName" />
                <asp:BoundField DataField="Date Occurred" HeaderText="Date Occurred" SortExpression="Date Occurred" />
                <asp:BoundField DataField="threatName" HeaderText="threatName" SortExpression="threatName" />
                <asp:BoundField DataField="objectName" HeaderText="objectName" SortExpression="objectName" />
                <asp:BoundField DataField="actionTaken" HeaderText="actionTaken" SortExpression="actionTaken" />
            </Columns>
        </asp:GridView>
        <div id="columnChooser"></div>
    </form>
    <script>setupColumns('gv_threats');</script>
</body>
</html>
