/*
 * Exercises the tab and part calls of ME_Dashboard.aspx as the signed-in admin, whose rows are
 * stored under AdminID 1. Each check reads solveren.DashboardTabs and DashboardParts directly. Tab
 * and Part insert rows by SQL, so tests can set up tabs of admin 2 and confirm the page neither
 * shows nor changes them.
 */
using System;
using System.IO;
using Xunit;

namespace Security.Tests
{
    public class DashboardTests : SiteTest
    {
        private const string Page = "ME_Dashboard.aspx";

        private static int Tab(int admin, string name) =>
            Convert.ToInt32(Site.Scalar("INSERT INTO solveren.DashboardTabs (AdminID, tabName) VALUES (@p0, @p1) RETURNING tabID", admin, name));

        private static int Part(int tab, string url) =>
            Convert.ToInt32(Site.Scalar("INSERT INTO solveren.DashboardParts (tabID, URL) VALUES (@p0, @p1) RETURNING partID", tab, url));

        /// <summary>
        /// PostgreSQL returns count(*) as bigint, which the cast to long relies on.
        /// </summary>
        private static long Count(string table) => (long)Site.Scalar("SELECT count(*) FROM solveren." + table);

        [Fact]
        public void OpenListsThePartsOnOfferUnderTheirTitles()
        {
            // The page offers the .aspx files found here, so two are written into the source tree
            // under Site.Root and deleted in finally even when an assertion fails.
            string folder = Path.Combine(Site.Root, "src", "SOLVEREN", "dashparts");
            File.WriteAllText(Path.Combine(folder, "test-chart.aspx"), "<html><head><title>\n  Threat Chart </title></head></html>");
            File.WriteAllText(Path.Combine(folder, "test-plain.aspx"), "<html></html>");
            try
            {
                string html = Site.Browser().Page(Page);
                // The title tag's text is offered with its newline and spaces trimmed. A file
                // without a title is offered as No Title Specified.
                Assert.Contains("<option value=\"dashparts/test-chart.aspx\">Threat Chart</option>", html);
                Assert.Contains("<option value=\"dashparts/test-plain.aspx\">No Title Specified</option>", html);
            }
            finally
            {
                File.Delete(Path.Combine(folder, "test-chart.aspx"));
                File.Delete(Path.Combine(folder, "test-plain.aspx"));
            }
        }

        [Fact]
        public void AddTabAddsAnEncodedTabForTheAdminAndAnEmptyNameAddsNothing()
        {
            var browser = Site.Browser();
            browser.Call(Page, "addTab", new { tabName = "Main <1>" });
            browser.Call(Page, "addTab", new { tabName = "" });
            // The tab is stored for admin 1 with its name HTML-encoded, and the empty name added
            // no row.
            Assert.Equal(new[] { "1:Main &lt;1&gt;" }, Site.Column("SELECT AdminID || ':' || tabName FROM solveren.DashboardTabs"));
        }

        [Fact]
        public void AddPartAddsAPartToTheAdminsTabAndANonNumericOrAnotherAdminsTabAddsNothing()
        {
            int tab = Tab(1, "Main"), theirs = Tab(2, "Theirs");
            var browser = Site.Browser();
            browser.Call(Page, "addPart", new { tabId = tab.ToString(), URL = "dashparts/chart.aspx?a=1&b=2" });
            browser.Call(Page, "addPart", new { tabId = "first", URL = "dashparts/chart.aspx" });
            browser.Call(Page, "addPart", new { tabId = theirs.ToString(), URL = "dashparts/chart.aspx" });
            // The URL is stored with & encoded as &amp;. The non-numeric tab ID and admin 2's tab
            // added nothing.
            Assert.Equal(new[] { tab + ":dashparts/chart.aspx?a=1&amp;b=2" }, Site.Column("SELECT tabID || ':' || URL FROM solveren.DashboardParts"));
        }

        [Fact]
        public void LoadDashboardRendersTheAdminsTabsAndTheAskedTabsParts()
        {
            // The name is stored already encoded and is expected back unchanged, so the page must
            // not encode it a second time.
            int first = Tab(1, "Main &amp; more"), second = Tab(1, "Second");
            Tab(2, "Not mine");
            int part = Part(second, "dashparts/chart.aspx");
            var browser = Site.Browser();

            // Tab ID 0 shows the admin's first tab, which has no parts, so no iframe appears.
            string start = browser.Call(Page, "loadDashboard", new { tabId = "0" }).GetString();
            Assert.Contains($"data-tab-id=\"{first}\">Main &amp; more</a>", start);
            Assert.Contains($"data-tab-id=\"{second}\">Second</a>", start);
            Assert.Contains($"<div id=\"dashParts\" data-tab-id=\"{first}\">", start);
            Assert.DoesNotContain("iframe", start);
            Assert.DoesNotContain("Not mine", start);

            string shown = browser.Call(Page, "loadDashboard", new { tabId = second.ToString() }).GetString();
            // Each part becomes an iframe on its URL, tagged with its part ID.
            Assert.Contains($"<div class=\"dashPart\" data-part-id=\"{part}\"><iframe src=\"dashparts/chart.aspx\"></iframe></div>", shown);
        }

        [Fact]
        public void DeletePartAndDeleteTabRemoveOnlyTheAdminsOwn()
        {
            int mine = Tab(1, "Mine"), theirs = Tab(2, "Theirs");
            int myPart = Part(mine, "dashparts/a.aspx"), theirPart = Part(theirs, "dashparts/b.aspx");
            Part(mine, "dashparts/c.aspx");
            var browser = Site.Browser();

            // The two calls aimed at admin 2's part and tab change nothing, so after myPart is
            // removed, 2 parts and 2 tabs remain.
            browser.Call(Page, "deletePart", new { partId = theirPart.ToString() });
            browser.Call(Page, "deleteTab", new { tabId = theirs.ToString() });
            browser.Call(Page, "deletePart", new { partId = myPart.ToString() });
            Assert.Equal(2, Count("DashboardParts"));
            Assert.Equal(2, Count("DashboardTabs"));

            // Deleting the tab also removes its remaining part c.aspx, which leaves only admin 2's
            // tab and part.
            browser.Call(Page, "deleteTab", new { tabId = mine.ToString() });
            Assert.Equal(new[] { "Theirs" }, Site.Column("SELECT tabName FROM solveren.DashboardTabs"));
            Assert.Equal(new[] { "dashparts/b.aspx" }, Site.Column("SELECT URL FROM solveren.DashboardParts"));
        }
    }
}
