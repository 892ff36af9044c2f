<%@ Page Language="C#" AutoEventWireup="true" Inherits="com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN.ME_Dashboard" %>
<!DOCTYPE html>
<html>
<head>
    <title>Dashboard</title>
    <script src="solveren.js"></script>
</head>
<body>
    <form id="Form1" runat="server">
        <div>
            <input type="text" id="tabName" />
            <button type="button" onclick="callPage('addTab', { tabName: val('tabName') }, function () { loadTab(currentTab()); })">Add tab</button>
            <button type="button" onclick="callPage('deleteTab', { tabId: currentTab() }, function () { loadTab('0'); })">Delete this tab</button>
        </div>
        <div>
            <select id="dashPart">
<% foreach (var part in loadDashParts()) { %>
                <option value="<%= HttpUtility.HtmlAttributeEncode(part.Key) %>"><%= HttpUtility.HtmlEncode(part.Value) %></option>
<% } %>
            </select>
            <button type="button" onclick="callPage('addPart', { tabId: currentTab(), URL: val('dashPart') }, function () { loadTab(currentTab()); })">Add part to this tab</button>
        </div>
        <div id="dashboard"></div>
    </form>
    <script>
        function currentTab() { var parts = document.getElementById('dashParts'); return parts ? parts.getAttribute('data-tab-id') : '0'; }
        function loadTab(tabId) {
            callPage('loadDashboard', { tabId: tabId }, function (html) {
                show('dashboard', html);
                Array.prototype.forEach.call(document.querySelectorAll('.dashTab'), function (tab) {
                    tab.onclick = function () { loadTab(tab.getAttribute('data-tab-id')); return false; };
                });
                Array.prototype.forEach.call(document.querySelectorAll('.dashPart'), function (part) {
                    var remove = document.createElement('button');
                    remove.type = 'button';
                    remove.textContent = 'Remove part';
                    remove.onclick = function () { callPage('deletePart', { partId: part.getAttribute('data-part-id') }, function () { loadTab(currentTab()); }); };
                    part.insertBefore(remove, part.firstChild);
                });
            });
        }
        loadTab('0');
    </script>
</body>
</html>
