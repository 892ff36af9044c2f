<%@ Page Language="C#" AutoEventWireup="true" Inherits="com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN.SE_Alerts" %>
<!DOCTYPE html>
<html>
<head>
    <title>Alert Profiles</title>
    <script src="solveren.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div>
            Name: <input type="text" id="newAlertName" />
            Description: <input type="text" id="newAlertDescription" />
            <button type="button" onclick="callPage('CreateAlert', { alertName: val('newAlertName'), alertDescription: val('newAlertDescription') }, reloadIf(1))">Create</button>
            <button type="button" onclick="callPage('CopyAlert', { alertID: ticked('alertSelect').split(',')[0], alertName: val('newAlertName'), alertDescription: val('newAlertDescription') }, reloadIf(1))">Copy ticked</button>
            <button type="button" onclick="callPage('DeleteAlert', { alertID: ticked('alertSelect') }, reloadIf(1))">Delete ticked</button>
            <span id="result"></span>
        </div>
        <asp:Panel ID="pa_alertList" runat="server">
            <asp:GridView ID="gv_alerts" runat="server" AutoGenerateColumns="false">
                <Columns>
                    <asp:TemplateField>
                        <ItemTemplate><input type="checkbox" class="alertSelect" value='<%# Eval("ID") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="Name" HeaderText="Name" />
                    <asp:BoundField DataField="Description" HeaderText="Description" />
                    <asp:TemplateField>
                        <ItemTemplate><a href="#" data-alert='<%# Eval("ID") %>' onclick="callPage('AlertSelected', { alertID: this.getAttribute('data-alert') }, function (html) { show('pa_alertView', html); }); return false;">Open</a></ItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>
        </asp:Panel>
        <asp:Panel ID="pa_alertView" runat="server"></asp:Panel>
        <button type="button" onclick="postSettings('SE_Alerts_Save.ashx', 'alertSettings', function (answer) { show('result', answer == '1' ? 'Saved' : answer); })">Save</button>
    </form>
</body>
</html>
