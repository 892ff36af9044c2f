/*
 * Drives ME_Endpoints.aspx, which lists agents and sends scan, update and configuration tasks to
 * an RA server, then checks its HTML, its replies and the solveren tables. Site.Refreshed is
 * handed the refreshClientData call and gives the browser used wherever the grid must already hold
 * agents. A plain Site.Browser() page shows none of the RA data until refreshClientData is called.
 * Filters and paging are changed by updating dbo.appSession. The RA server's tasks are read back
 * through Site.RaTasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Security.Tests
{
    public class EndpointsTests : SiteTest
    {
        private const string Page = "ME_Endpoints.aspx";

        // The agents' display names in the grid, in order.
        private static List<string> Agents(string html) =>
            Regex.Matches(html, @"<td>([\w-]+\.(?:sales|office))</td>").Select(m => m.Groups[1].Value).ToList();

        private static int AddProfile(string name, int scope)
        {
            // Every profile gets the same path, which the config task is later expected to carry.
            int id = Convert.ToInt32(Site.Scalar("INSERT INTO solveren.ConfigurationProfiles (ProfileName, ProfilePath) VALUES (@p0, '/profiles/x.xml') RETURNING ID", name));
            Site.Sql("INSERT INTO solveren.ConfigurationProfilesPermissions VALUES (@p0, @p1)", id, scope);
            return id;
        }

        [Fact]
        public void OpenListsTheFilteredAgentsWithTheirRaClientsIconsAndTheScopesProfiles()
        {
            AddProfile("Office policy", 2);
            AddProfile("Other scope policy", 9);
            string html = Site.Refreshed(Page, "refreshClientData").Page(Page);
            Assert.Equal(new[] { "pc-sales-01.sales", "pc-sales-02.sales", "srv-files.office" }, Agents(html));
            Assert.Contains("<td>192.0.2.11</td>", html);
            Assert.Contains("General/go_login.gif", html);
            Assert.Contains("General/go.gif", html);
            Assert.Contains("General/stop_offline.gif", html);
            // Only the profile granted to scope 2 is offered.
            Assert.Contains(">Office policy</option>", html);
            Assert.DoesNotContain("Other scope policy", html);
        }

        [Fact]
        public void TheMachineAndGroupFiltersKeepOtherAgentsOut()
        {
            // The * in machineFilter works as a wildcard and matches both pc- agents.
            Site.Sql("UPDATE dbo.appSession SET machineFilter = 'pc-*'");
            Assert.Equal(new[] { "pc-sales-01.sales", "pc-sales-02.sales" }, Agents(Site.Refreshed(Page, "refreshClientData").Page(Page)));
            // Clearing machineFilter and setting groupFilter to office leaves the one office
            // agent.
            Site.Sql("UPDATE dbo.appSession SET machineFilter = '', groupFilter = 'office'");
            Assert.Equal(new[] { "srv-files.office" }, Agents(Site.Browser().Page(Page)));
            Site.Sql("UPDATE dbo.appSession SET machineFilter = 'nothing-*'");
            // When no agent passes the filter, the response is only this text, so it must match
            // exactly, comment markers included.
            Assert.Equal("<!-- 1 --><!--Session is new, or has expired. Refreshing Data-->No clients found.", Site.Browser().Page(Page));
        }

        [Fact]
        public void ThePageShowsTheRowsOfTheAdminsPage()
        {
            // startRow 2 with one row per page shows only the second agent, so startRow counts
            // from 1.
            Site.Sql("UPDATE dbo.appSession SET startRow = 2, rowPerPage = 1");
            Assert.Equal(new[] { "pc-sales-02.sales" }, Agents(Site.Refreshed(Page, "refreshClientData").Page(Page)));
        }

        [Fact]
        public void AHeaderClickSortsAndASecondClickReverses()
        {
            var browser = Site.Refreshed(Page, "refreshClientData");
            string html = browser.Page(Page);
            // The first click on clientName already sorts descending: srv before pc-sales-02
            // before pc-sales-01.
            string once = browser.SortBy(Page, html, "gv_manageendpoints", "clientName");
            Assert.Equal(new[] { "srv-files.office", "pc-sales-02.sales", "pc-sales-01.sales" }, Agents(once));
            string twice = browser.SortBy(Page, once, "gv_manageendpoints", "clientName");
            Assert.Equal(Agents(once).AsEnumerable().Reverse(), Agents(twice));
        }

        [Fact]
        public void ScanUpdateAndConfigureReachTheRaServerForTheTickedClientsWithTheScopesProfiles()
        {
            int profile = AddProfile("Office policy", 2), other = AddProfile("Other scope policy", 9);
            var browser = Site.Refreshed(Page, "refreshClientData");
            // A profile granted to another scope is refused with 0 and sends no task, since only
            // three tasks are recorded below.
            Assert.Equal(0, browser.Call(Page, "ApplyConfig", new { clientIDs = "3,", profileID = other.ToString() }).GetInt32());
            Assert.Equal(1, browser.Call(Page, "startScan", new { clientIDs = "1,3," }).GetInt32());
            Assert.Equal(1, browser.Call(Page, "startUpdate", new { clientIDs = "2," }).GetInt32());
            Assert.Equal(1, browser.Call(Page, "ApplyConfig", new { clientIDs = "1,2,", profileID = profile.ToString() }).GetInt32());

            var tasks = Site.RaTasks();
            // Tasks are recorded in the order sent, and the trailing comma of clientIDs gives no
            // empty client.
            Assert.Equal(new[] { "scan", "update", "config" }, tasks.Select(t => (string)t.Attribute("kind")));
            Assert.Equal(new[] { "1,3", "2", "1,2" }, tasks.Select(t => string.Join(",", t.Elements("client").Select(c => (string)c.Attribute("id")))));
            Assert.Contains("ERA_TARGET_LOCAL_DRIVES", tasks[0].Elements("target").Select(t => t.Value));
            Assert.Equal("/profiles/x.xml", tasks[2].Element("profile").Value);
            // Applying the profile records its ID and name against each ticked client.
            Assert.Equal(new[] { "1", "2" }, Site.Column("SELECT eClientID FROM solveren.EndpointMetaData WHERE configPolicyID = @p0 AND configPolicy = 'Office policy' ORDER BY 1", profile));
            Assert.Contains("<td>Office policy</td>", Site.Browser().Page(Page));
        }

        [Fact]
        public void TasksAndRefreshFailWhenTheRaServerIsUnreachable()
        {
            int profile = AddProfile("Office policy", 2);
            var browser = Site.Refreshed(Page, "refreshClientData");
            // Removing the RA state file makes every RA call fail. The task calls answer 0,
            // refresh answers the string 0, and no policy is recorded.
            File.Delete(Site.RaState);
            Assert.Equal(0, browser.Call(Page, "startScan", new { clientIDs = "1," }).GetInt32());
            Assert.Equal(0, browser.Call(Page, "startUpdate", new { clientIDs = "1," }).GetInt32());
            Assert.Equal(0, browser.Call(Page, "ApplyConfig", new { clientIDs = "1,", profileID = profile.ToString() }).GetInt32());
            Assert.Equal("0", browser.Call(Page, "refreshClientData", new { }).GetString());
            Assert.Empty(Site.Column("SELECT eClientID FROM solveren.EndpointMetaData WHERE configPolicyID IS NOT NULL"));
        }

        [Fact]
        public void ARefreshPullsTheRaServersDataKeepsPoliciesAndAnOpenPageShowsIt()
        {
            var browser = Site.Browser();
            Assert.DoesNotContain("192.0.2.11", browser.Page(Page));
            // A policy stored before the refresh must survive it.
            Site.Sql("INSERT INTO solveren.EndpointMetaData VALUES ('1', 'Office policy', 7)");
            Thread.Sleep(1100); // LastRefresh is compared with the page's session time to the second
            Assert.Equal("1", browser.Call(Page, "refreshClientData", new { }).GetString());

            Assert.NotNull(Site.Scalar("SELECT LastRefresh FROM solveren.ServerSettings"));
            // The refresh adds clients 2 and 3 with no policy and keeps client 1's.
            Assert.Equal(new[] { "1:Office policy", "2:", "3:" }, Site.Column("SELECT eClientID || ':' || coalesce(configPolicy, '') FROM solveren.EndpointMetaData ORDER BY 1"));
            Assert.Equal("2", Site.Scalar("SELECT count(*) FROM solveren.ThreatData").ToString());
            Assert.Contains("<td>192.0.2.11</td>", browser.Page(Page));
        }

        [Fact]
        public void ColumnDisplayStoresTheAdminsColumns()
        {
            var browser = Site.Refreshed(Page, "refreshClientData");
            browser.Page(Page);
            // Columns are kept in the order given and come back comma-joined with a trailing
            // comma.
            browser.Call(Page, "ColumnDisplay", new { action = "set", values = new[] { "displayName", "clientName" } });
            Assert.Equal("displayName,clientName,", browser.Call(Page, "ColumnDisplay", new { action = "get" }).GetString());
            Assert.Contains("setupColumns('gv_manageendpoints')", browser.Page(Page));
        }

        [Fact]
        public void ClientSelectedShowsTheClientsDetailsEncoded()
        {
            // The XML attribute decodes to Endpoint <Antivirus>, which must reach the details
            // HTML-encoded again.
            Site.RaServer("<client clientID='1' clientName='pc-sales-01' productName='Endpoint &lt;Antivirus&gt;' />");
            var browser = Site.Refreshed(Page, "refreshClientData");
            string details = browser.Call(Page, "clientSelected", new { clientID = "1" }).GetString();
            Assert.Contains("<td>pc-sales-01</td>", details);
            Assert.Contains("<td>Endpoint &lt;Antivirus&gt;</td>", details);
            Assert.Contains("<td>101</td>", details);
            // An unknown ID and an empty ID give different messages.
            Assert.Equal("No client found with this ID.", browser.Call(Page, "clientSelected", new { clientID = "99" }).GetString());
            Assert.Equal("Error loading client data.", browser.Call(Page, "clientSelected", new { clientID = "" }).GetString());
        }

        [Fact]
        public void TheLicenceSummaryCountsTheRaServersLicencesAndClients()
        {
            string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");
            // Three licences: 4 seats expired ten days ago, 5 expire in 20 days and 25 in a year.
            Site.RaServer("<client clientID='1' clientName='pc-sales-01' /><client clientID='2' clientName='pc-sales-02' />" +
                $"<license license_clients='4' license_expires='{Day(-10)}' /><license license_clients='5' license_expires='{Day(20)}' />" +
                $"<license license_clients='25' license_expires='{Day(365)}' />");
            string html = Site.Refreshed(Page, "refreshClientData").Page(Page);
            // Total is 5 + 25 = 30 and applied is the 2 clients, so available is 30 - 2 = 28.
            Assert.Contains("Full Available (Purchased not applied):</label>28<br />", html);
            Assert.Contains("Applied:</label>2<br />", html);
            Assert.Contains("Total (Purchased licenses minus expired):</label>30<br />", html);
            Assert.Contains("Expired Licenses:</label>4<br />", html);
            // 9 is 4 + 5, so the expired licence is counted among those expiring, and the one a
            // year out is not counted even at 90 days.
            Assert.Contains("Expiring in the next 30 days:</label>9<br />", html);
            Assert.Contains("Expiring in the next 90 days:</label>9<br />", html);
            // Each licence element becomes one row.
            Assert.Equal("3", Site.Scalar("SELECT count(*) FROM solveren.LicenseData").ToString());
        }
    }
}
