<%@ Page Language="C#" AutoEventWireup="true" Inherits="com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN.SE_Profiles" %>
<!DOCTYPE html>
<html>
<head>
    <title>Configuration Profiles</title>
    <script src="solveren.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <div>
            Name: <input type="text" id="newProfileName" />
            Description: <input type="text" id="newProfileDescription" />
            <button type="button" onclick="callPage('CreateProfileNew', { profileName: val('newProfileName'), profileDescription: val('newProfileDescription') }, reloadIf(1))">New</button>
            <button type="button" onclick="callPage('CopyProfile', { profileID: ticked('profileSelect'), profileName: val('newProfileName'), profileDescription: val('newProfileDescription') }, reloadIf(1))">Copy ticked</button>
            <input type="file" id="profileFile" accept=".xml" />
            <button type="button" onclick="uploadProfile()">Upload</button>
            <button type="button" onclick="callPage('DeleteProfile', { profileID: ticked('profileSelect') }, reloadIf(1))">Delete ticked</button>
            <button type="button" onclick="callPage('ApplyConfig', { profileID: ticked('profileSelect').split(',')[0] }, function (answer) { show('result', answer == 1 ? 'Applied' : 'Failed: ' + answer); })">Apply ticked</button>
            <span id="result"></span>
        </div>
        <asp:Panel ID="pa_profileList" runat="server">
            <asp:GridView ID="gv_profiles" runat="server" AutoGenerateColumns="false">
                <Columns>
                    <asp:TemplateField>
                        <ItemTemplate><input type="checkbox" class="profileSelect" value='<%# Eval("ID") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="ProfileName" HeaderText="Name" />
                    <asp:BoundField DataField="ProfileDescription" HeaderText="Description" />
                    <asp:TemplateField>
                        <ItemTemplate><a href="#" data-profile='<%# Eval("ID") %>' onclick="callPage('profileSelected', { profileID: this.getAttribute('data-profile') }, function (html) { show('pa_profileView', html); }); return false;">Open</a></ItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>
        </asp:Panel>
        <asp:Panel ID="pa_profileView" runat="server"></asp:Panel>
        <button type="button" onclick="postSettings('SE_Profiles_Save.ashx', 'profileSettings', function (answer) { show('result', answer); })">Save</button>
    </form>
    <script>
        function uploadProfile() {
            var data = new FormData();
            data.append('profile', document.getElementById('profileFile').files[0]);
            var request = new XMLHttpRequest();
            request.open('POST', 'SE_Profiles_Uploader.ashx');
            request.onload = function () {
                if (request.responseText == 'error') { show('result', 'Not an XML file'); return; }
                callPage('CreateProfile', { profileName: val('newProfileName'), profileDescription: val('newProfileDescription'), filePath: request.responseText }, reloadIf(1));
            };
            request.send(data);
        }
    </script>
</body>
</html>
