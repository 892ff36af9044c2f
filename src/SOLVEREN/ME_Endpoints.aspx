<%@ Page Language="C#" AutoEventWireup="true" Inherits="com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN.ME_Endpoints" %>
<!DOCTYPE html>
<html>
<head>
    <title>Manage Endpoints</title>
    <script src="solveren.js"></script>
</head>
<body>
    <form id="Form1" runat="server">
        <div id="licenses"><%= getLicenseInfo() %></div>
        <div>
            <button type="button" onclick="callPage('startScan', { clientIDs: ticked('clientSelect') }, reloadIf(1))">Scan</button>
            <button type="button" onclick="callPage('startUpdate', { clientIDs: ticked('clientSelect') }, reloadIf(1))">Update</button>
            <asp:DropDownList ID="ddl_config" runat="server" />
            <button type="button" onclick="callPage('ApplyConfig', { clientIDs: ticked('clientSelect'), profileID: val('ddl_config') }, function (answer) { if (answer == 1) callPage('refreshClientData', {}, reloadIf('1')); else show('result', 'Failed: ' + answer); })">Apply configuration</button>
            <button type="button" onclick="callPage('refreshClientData', {}, reloadIf('1'))">Refresh</button>
            <span id="result"></span>
        </div>
        <asp:GridView ID="gv_manageendpoints" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnSorting="gv_manageendpoints_Sorting">
            <Columns>
                <asp:TemplateField>
                    <ItemTemplate><input type="checkbox" class="clientSelect" value='<%# Eval("clientID") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:BoundField DataField="statusIcon" HtmlEncode="false" />
                <asp:BoundField DataField="displayName" HeaderText="displayName" SortExpression="displayName" />
                <asp:BoundField DataField="clientName" HeaderText="clientName" SortExpression="clientName" />
                <asp:BoundField DataField="groupName" HeaderText="groupName" SortExpression="groupName" />
                <asp:BoundField DataField="ipAddress" HeaderText="ipAddress" SortExpression="ipAddress" />
                <asp:BoundField DataField="productName" HeaderText="productName" SortExpression="productName" />
                <asp:BoundField DataField="productVersion" HeaderText="productVersion" SortExpression="productVersion" />
                <asp:BoundField DataField="virusSignatureDB" HeaderText="virusSignatureDB" SortExpression="virusSignatureDB" />
                <asp:BoundField DataField="lastConnected" HeaderText="lastConnected" SortExpression="lastConnected" />
                <asp:BoundField DataField="configPolicy" HeaderText="configPolicy" SortExpression="configPolicy" />
                <asp:TemplateField>
                    <ItemTemplate><a href="#" data-client='<%# Eval("clientID") %>' onclick="callPage('clientSelected', { clientID: this.getAttribute('data-client') }, function (html) { show('clientPanel', html); }); return false;">Details</a></ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
        <div id="columnChooser"></div>
        <div id="clientPanel"></div>
    </form>
    <script>setupColumns('gv_manageendpoints');</script>
</body>
</html>
