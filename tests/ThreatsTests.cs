/*
 * Drives the threats page against RA server state written per test, covering refresh, listing,
 * machine filtering, header sorting, an unreachable server and stored column choices. Threats
 * extracts the known threat names in page order, so assertions check both membership and order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Security.Tests
{
    public class ThreatsTests : SiteTest
    {
        private const string Page = "ME_Threats.aspx";

        /// <summary>
        /// Client 4, laptop-x, has no agent label in SiteTest's seed, so its threat "Outsider" is
        /// never expected in any list.
        /// </summary>
        private const string Log =
            "<client clientID='1' clientName='pc-sales-01' /><client clientID='3' clientName='srv-files' /><client clientID='4' clientName='laptop-x' />" +
            "<threat clientID='1' clientName='pc-sales-01' dateOccurred='2026-12-10 09:00:00' threatName='Alpha' />" +
            "<threat clientID='3' clientName='srv-files' dateOccurred='2026-12-12 09:00:00' threatName='Bravo' />" +
            "<threat clientID='1' clientName='pc-sales-01' dateOccurred='2026-12-11 09:00:00' threatName='Charlie' />" +
            "<threat clientID='4' clientName='laptop-x' dateOccurred='2026-12-13 09:00:00' threatName='Outsider' />";

        /// <summary>
        /// Returns the threat names found in table cells, in page order, limited to the names the
        /// tests use.
        /// </summary>
        private static List<string> Threats(string html) =>
            Regex.Matches(html, @"<td>(Alpha|Bravo|Charlie|Delta|Outsider)</td>").Select(m => m.Groups[1].Value).ToList();

        [Fact]
        public void OpenListsTheFilteredAgentsThreatsNewestFirstWithIcons()
        {
            Site.RaServer(Log);
            string html = Site.Refreshed(Page, "refreshThreatData").Page(Page);
            // The newest threat is listed first, and Outsider is left out.
            Assert.Equal(new[] { "Bravo", "Charlie", "Alpha" }, Threats(html));
            Assert.Contains("General/stop_offline.gif", html);
            // Threats show the agent's full label, pc-sales-01.sales, rather than the RA client
            // name.
            Assert.Contains("<td>pc-sales-01.sales</td>", html);

            // The machine filter srv-* leaves only srv-files, which a fresh browser sees without a
            // refresh.
            Site.Sql("UPDATE dbo.appSession SET machineFilter = 'srv-*'");
            Assert.Equal(new[] { "Bravo" }, Threats(Site.Browser().Page(Page)));
        }

        [Fact]
        public void AnEmptyLogSaysNoThreatsFound()
        {
            Site.RaServer("<client clientID='1' clientName='pc-sales-01' />");
            // With no threats, the page answers only this text.
            Assert.Equal("No threats found", Site.Refreshed(Page, "refreshThreatData").Page(Page));
        }

        [Fact]
        public void AHeaderClickSortsAndASecondClickReverses()
        {
            Site.RaServer(Log);
            var browser = Site.Refreshed(Page, "refreshThreatData");
            // The first click sorts by name ascending, and the second click on the same column
            // reverses it.
            string once = browser.SortBy(Page, browser.Page(Page), "gv_threats", "threatName");
            Assert.Equal(new[] { "Alpha", "Bravo", "Charlie" }, Threats(once));
            string twice = browser.SortBy(Page, once, "gv_threats", "threatName");
            Assert.Equal(new[] { "Charlie", "Bravo", "Alpha" }, Threats(twice));
        }

        [Fact]
        public void ARefreshShowsTheNewEntriesAndFailsWhenTheRaServerIsUnreachable()
        {
            Site.RaServer(Log);
            var browser = Site.Refreshed(Page, "refreshThreatData");
            Assert.DoesNotContain("Delta", browser.Page(Page));
            Site.RaServer(Log.Replace("Alpha", "Delta"));
            // Refreshing in the same session replaces the listed data, so Alpha gives way to
            // Delta.
            Assert.Equal("1", browser.Call(Page, "refreshThreatData", new { }).GetString());
            Assert.Equal(new[] { "Bravo", "Charlie", "Delta" }, Threats(browser.Page(Page)));

            Site.Sql("UPDATE solveren.ServerSettings SET ServerAddress = ''");
            // A blank server address makes the refresh answer "0".
            Assert.Equal("0", browser.Call(Page, "refreshThreatData", new { }).GetString());
        }

        [Fact]
        public void ColumnDisplayStoresTheAdminsThreatColumns()
        {
            var browser = Site.Refreshed(Page, "refreshThreatData");
            browser.Page(Page);
            browser.Call(Page, "ColumnDisplay", new { action = "set", values = new[] { "threatName", "Date Occurred" } });
            // Columns are stored per admin as a comma-terminated list.
            Assert.Equal("threatName,Date Occurred,", browser.Call(Page, "ColumnDisplay", new { action = "get" }).GetString());
            Assert.Equal("threatName,Date Occurred,", Site.Scalar("SELECT me_threat_columns FROM solveren.AdminPrefs"));
        }
    }
}
