/*
 * Drives SE_Alerts.aspx and its save handler through Site.Browser(), then checks the returned HTML
 * and reads the solveren alert tables directly. Create makes profiles through the page, which
 * grants them to scope 2, as the assertions show. Foreign inserts a profile granted only to scope
 * 9, so each test can show that the page acts on the admin's own profiles and hides or refuses
 * that one. Several assertions count or list whole tables, so each test expects to start with no
 * alert profiles.
 */
using System;
using System.Linq;
using Xunit;

namespace Security.Tests
{
    public class AlertsTests : SiteTest
    {
        private const string Page = "SE_Alerts.aspx";

        private static int Create(string name)
        {
            // CreateAlert answers 1 on success. The new ID is then read back as the highest ID in
            // AlertProfiles, which holds only while IDs rise and nothing else adds a profile in
            // between.
            Assert.Equal(1, Site.Browser().Call(Page, "CreateAlert", new { alertName = name, alertDescription = name + " description" }).GetInt32());
            return Convert.ToInt32(Site.Scalar("SELECT max(ID) FROM solveren.AlertProfiles"));
        }

        // An alert profile granted to another scope only.
        private static int Foreign()
        {
            // Goes through SQL instead of CreateAlert, and RETURNING hands back the generated ID
            // for the grant that follows.
            int id = Convert.ToInt32(Site.Scalar("INSERT INTO solveren.AlertProfiles (Name) VALUES ('Other scope') RETURNING ID"));
            Site.Sql("INSERT INTO solveren.AlertProfilesPermissions VALUES (@p0, 9)", id);
            return id;
        }

        /// <summary>
        /// Gives the editor HTML that AlertSelected returns, or its error text for an unparsable or
        /// foreign ID.
        /// </summary>
        private static string Open(int id) => Site.Browser().Call(Page, "AlertSelected", new { alertID = id.ToString() }).GetString();

        [Fact]
        public void OpenListsTheProfilesGrantedToTheAdminsScope()
        {
            Create("Mine");
            Foreign();
            string html = Site.Browser().Page(Page);
            // Keeps only the HTML from the list's element up to the view's element, so Mine must
            // sit in the list itself; this assumes pa_alertList comes before pa_alertView.
            string list = html.Substring(html.IndexOf("id=\"pa_alertList\""), html.IndexOf("id=\"pa_alertView\"") - html.IndexOf("id=\"pa_alertList\""));
            Assert.Contains("<td>Mine</td>", list);
            // Unlike Mine, the foreign profile is looked for on the whole page.
            Assert.DoesNotContain("Other scope", html);
        }

        [Fact]
        public void CreateAlertAddsAProfileWithItsRowsAndAnEmptyNameAddsNothing()
        {
            int id = Create("New alert");
            // The new profile is granted to scope 2. Its join of action and trigger rows counts 1,
            // so it got exactly one row of each.
            Assert.Equal("2", Site.Scalar("SELECT ScopeID FROM solveren.AlertProfilesPermissions WHERE AlertID = @p0", id).ToString());
            Assert.Equal(1L, Site.Scalar("SELECT count(*) FROM solveren.AlertProfilesActions a JOIN solveren.AlertProfilesTriggers t USING (AlertID) WHERE AlertID = @p0", id));
            Assert.Contains("<td>New alert</td>", Site.Browser().Page(Page));
            // An empty name makes CreateAlert answer 0, and the total of 1 that follows shows only
            // New alert was stored.
            Assert.Equal(0, Site.Browser().Call(Page, "CreateAlert", new { alertName = "", alertDescription = "x" }).GetInt32());
            Assert.Equal(1L, Site.Scalar("SELECT count(*) FROM solveren.AlertProfiles"));
        }

        [Fact]
        public void CopyAlertCopiesActionsTriggersGroupsAndGrantsOfTheAdminsOwn()
        {
            int source = Create("Source");
            // Non-default values are set on the source so that the copy's single joined row below
            // can show they were carried over.
            Site.Sql("UPDATE solveren.AlertProfilesActions SET CreateAlarm = true, RunScriptID = 5001 WHERE AlertID = @p0", source);
            Site.Sql("UPDATE solveren.AlertProfilesTriggers SET DefinitionsOutOfDateDays = 3 WHERE AlertID = @p0", source);
            Site.Sql("INSERT INTO solveren.AlertProfilesMachineGroup VALUES (@p0, 'sales')", source);
            var browser = Site.Browser();
            Assert.Equal(1, browser.Call(Page, "CopyAlert", new { alertID = source.ToString(), alertName = "Copy", alertDescription = "" }).GetInt32());
            // A non-numeric ID and a profile of another scope each answer 0.
            Assert.Equal(0, browser.Call(Page, "CopyAlert", new { alertID = "abc", alertName = "Copy", alertDescription = "" }).GetInt32());
            Assert.Equal(0, browser.Call(Page, "CopyAlert", new { alertID = Foreign().ToString(), alertName = "Copy", alertDescription = "" }).GetInt32());

            int copy = Convert.ToInt32(Site.Scalar("SELECT ID FROM solveren.AlertProfiles WHERE Name = 'Copy'"));
            // One string joins the copy's action, trigger, group and grant values. PostgreSQL
            // writes the boolean as true, and the grant to 2 shows the copy goes to the admin's
            // scope.
            Assert.Equal("true,5001,3,sales,2", Site.Scalar(@"SELECT a.CreateAlarm || ',' || a.RunScriptID || ',' || t.DefinitionsOutOfDateDays || ',' || g.GroupName || ',' || p.ScopeID
                FROM solveren.AlertProfilesActions a JOIN solveren.AlertProfilesTriggers t USING (AlertID) JOIN solveren.AlertProfilesMachineGroup g USING (AlertID)
                JOIN solveren.AlertProfilesPermissions p USING (AlertID) WHERE AlertID = @p0", copy));
        }

        [Fact]
        public void DeleteAlertRemovesEachListedProfileOfTheAdminsScopeAndItsRows()
        {
            // other is in the delete list but belongs to scope 9; kept is not in the list.
            int first = Create("First"), second = Create("Second"), kept = Create("Kept"), other = Foreign();
            Site.Sql("INSERT INTO solveren.AlertProfilesMachineGroup VALUES (@p0, 'sales')", first);
            // The IDs are comma-separated with a trailing comma.
            Assert.Equal(1, Site.Browser().Call(Page, "DeleteAlert", new { alertID = first + "," + second + "," + other + "," }).GetInt32());
            foreach (string table in new[] { "AlertProfilesActions", "AlertProfilesTriggers", "AlertProfilesMachineGroup", "AlertProfilesPermissions" })
            {
                // Apart from the foreign profile's rows, every row left in each child table
                // belongs to kept, so first's machine group and all rows of first and second are
                // gone.
                Assert.All(Site.Column("SELECT AlertID FROM solveren." + table + " WHERE AlertID <> @p0", other), alert => Assert.Equal(kept.ToString(), alert));
            }
            // The foreign profile survives even though it was listed.
            Assert.Equal(new[] { "Kept", "Other scope" }, Site.Column("SELECT Name FROM solveren.AlertProfiles ORDER BY ID"));
        }

        [Fact]
        public void AlertSelectedShowsTheStoredProfileScriptsAndTheScopesGroups()
        {
            // The angle brackets check that the editor HTML-encodes the name.
            int id = Create("Editor <test>");
            Site.Sql("UPDATE solveren.AlertProfilesActions SET RunScript = true, RunScriptID = 5002, EmailRecipientsAddress = 'a@b.c' WHERE AlertID = @p0", id);
            Site.Sql("UPDATE solveren.AlertProfilesTriggers SET ThreatDetected = true, ClientMissedCheckinDays = 14 WHERE AlertID = @p0", id);
            // After the editor is opened, only office is left in the table, so AlertSelected
            // removes the gone row.
            Site.Sql("INSERT INTO solveren.AlertProfilesMachineGroup VALUES (@p0, 'office'), (@p0, 'gone')", id);
            string editor = Open(id);

            Assert.Contains("<span>Editor &lt;test&gt;</span>", editor);
            Assert.Contains("id=\"currentAlertID\" name=\"currentAlertID\" class=\"alertSettings\" type=\"hidden\" value=\"" + id + "\"", editor);
            // A ticked box ends in checked> and an unticked one has a space before >, and these
            // exact strings rely on that.
            Assert.Contains("name=\"tgr_threatDetected\" value=\"1\" checked>", editor);
            Assert.Contains("name=\"tgr_outOfDate\" value=\"1\" >", editor);
            Assert.Contains("name=\"tgr_missedCheckinDays\" class=\"alertSettings\" value=\"14\"", editor);
            Assert.Contains("name=\"act_runScript\" value=\"1\" checked>", editor);
            Assert.Contains("value=\"a@b.c\"", editor);
            // The stored RunScriptID 5002 is marked selected, and 5001 is listed without it.
            Assert.Contains("<option value=\"5002\" selected=selected>Shared\\Collect Logs</option>", editor);
            Assert.Contains("<option value=\"5001\" >Private\\admin\\Restart Agent</option>", editor);
            Assert.Contains("name=\"grp_office\" checked=checked />office", editor);
            Assert.Contains("name=\"grp_sales\"  />sales", editor);
            Assert.DoesNotContain("elsewhere", editor);
            Assert.Equal(new[] { "office" }, Site.Column("SELECT GroupName FROM solveren.AlertProfilesMachineGroup"));
            // A non-numeric ID and a foreign profile both give this same text.
            Assert.Equal("Error loading alert data. Invalid Alert ID", Site.Browser().Call(Page, "AlertSelected", new { alertID = "x" }).GetString());
            Assert.Equal("Error loading alert data. Invalid Alert ID", Open(Foreign()));
        }

        [Fact]
        public void SavingTheEditorStoresItsFieldsAndReopeningShowsThem()
        {
            int id = Create("Saved");
            // EditorBody's output is edited by plain string replacement, so it relies on the
            // defaults of 7 days and script 0. The address holds an apostrophe, a comma and an
            // ampersand, and it is escaped so that the & does not split the form. The ticked boxes
            // are appended by hand.
            string body = Site.EditorBody(Open(id), "alertSettings")
                .Replace("tgr_outOfDateDays=7", "tgr_outOfDateDays=12").Replace("act_runScriptID=0", "act_runScriptID=5001")
                .Replace("act_emailRecipientsAddress=", "act_emailRecipientsAddress=" + Uri.EscapeDataString("it's@b.c, d&e@f.g"))
                + "&tgr_outOfDate=1&act_emailRecipients=1&grp_sales=sales&grp_sales=sales"; // a key posted twice is taken once
            // The save handler answers 1 on success.
            Assert.Equal("1", Site.Browser().Post("SE_Alerts_Save.ashx", body));

            string editor = Open(id);
            Assert.Contains("name=\"tgr_outOfDate\" value=\"1\" checked>", editor);
            Assert.Contains("name=\"tgr_outOfDateDays\" class=\"alertSettings\" value=\"12\"", editor);
            Assert.Contains("name=\"act_emailRecipients\" value=\"1\" checked>", editor);
            // Reopening shows the address HTML-encoded, with the apostrophe as &#39; and the
            // ampersand as &amp;.
            Assert.Contains("value=\"it&#39;s@b.c, d&amp;e@f.g\"", editor);
            Assert.Contains("<option value=\"5001\" selected=selected>", editor);
            Assert.Contains("name=\"grp_sales\" checked=checked />", editor);
            // tgr_threatDetected was never posted, so it reads back unticked.
            Assert.Contains("name=\"tgr_threatDetected\" value=\"1\" >", editor);

            // A zero, non-numeric or foreign ID each gives the same error text.
            Assert.Equal("Error while saving: Invalid Alert ID", Site.Browser().Post("SE_Alerts_Save.ashx", "currentAlertID=0&tgr_outOfDate=1"));
            Assert.Equal("Error while saving: Invalid Alert ID", Site.Browser().Post("SE_Alerts_Save.ashx", "currentAlertID=x"));
            Assert.Equal("Error while saving: Invalid Alert ID", Site.Browser().Post("SE_Alerts_Save.ashx", "currentAlertID=" + Foreign() + "&tgr_outOfDate=1"));
        }
    }
}
