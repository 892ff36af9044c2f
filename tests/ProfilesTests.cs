/*
 * Tests the profile page's page methods, its uploader and its save handler against the running
 * site, checking database rows, the profile XML files on disk and the editor's HTML. Each test
 * starts from the tables SiteTest empties. Helpers create profiles through CreateProfileNew, read
 * them back with SQL and XPath, and build save bodies from the editor's own fields through
 * Site.EditorBody and With. Profiles moved to scope 9 are ones the session's admin is not granted,
 * and several tests check that the page refuses them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml;
using Xunit;

namespace Security.Tests
{
    public class ProfilesTests : SiteTest
    {
        private const string Page = "SE_Profiles.aspx";
        private const string Gui = "/SOLVEREN/SECTION[@ID='1000105']/SETTINGS/PLUGINS/PLUGIN[@ID='1000600']/PROFILES/NODE[@TYPE='SUBNODE']/";
        /// <summary>
        /// New profiles' files are expected under this folder. The uploader test counts the files
        /// in it, and CreateProfile accepts paths inside it.
        /// </summary>
        private static readonly string Folder = Path.Combine(Site.Root, "src", "SOLVEREN", "profiles");

        /// <summary>
        /// The page method answers 1 on success and returns no ID, so the highest ID is taken as
        /// the new profile's. This depends on tests running one at a time, as Site.cs sets for the
        /// assembly.
        /// </summary>
        private static int CreateNew(string name)
        {
            Assert.Equal(1, Site.Browser().Call(Page, "CreateProfileNew", new { profileName = name, profileDescription = name + " description" }).GetInt32());
            return Convert.ToInt32(Site.Scalar("SELECT max(ID) FROM solveren.ConfigurationProfiles"));
        }

        // A profile granted to another scope only.
        private static int Foreign()
        {
            int id = CreateNew("Other scope");
            // Moves the grant that CreateNew made for scope 2 over to scope 9, so the session's
            // admin no longer sees this profile.
            Site.Sql("UPDATE solveren.ConfigurationProfilesPermissions SET ScopeID = 9 WHERE ProfileID = @p0", id);
            return id;
        }

        private static string PathOf(int id) => (string)Site.Scalar("SELECT ProfilePath FROM solveren.ConfigurationProfiles WHERE ID = @p0", id);
        /// <summary>
        /// Returns the editor's HTML for the profile. For an unknown or foreign ID it returns the
        /// text "Error loading profile." instead.
        /// </summary>
        private static string Editor(int id) => Site.Browser().Call(Page, "profileSelected", new { profileID = id.ToString() }).GetString();
        /// <summary>
        /// Posts a form-encoded body to the save handler, which answers JSON whose "d" is "success"
        /// or "error".
        /// </summary>
        private static string Save(string body) => Site.Browser().Post("SE_Profiles_Save.ashx", body);

        // The editor's body with fields changed, added or (null) left out, as a person's edits would post it.
        private static string With(string body, params (string key, string value)[] changes)
        {
            // Splitting on '&' is sound because EditorBody escapes every value, so an '&' inside a
            // value arrives as %26.
            var pairs = body.Split('&').ToList();
            foreach (var (key, value) in changes)
            {
                // Every pair with the key is removed before one is added, so a change replaces
                // even duplicated pairs. The "=" suffix keeps win_ra_RAClientPassword from
                // matching win_ra_RAClientPasswordAlt.
                pairs.RemoveAll(pair => pair.StartsWith(key + "="));
                // A null value leaves the key out, as an unticked box would post it. Given values
                // are used as they are, so callers pass them already URL-encoded.
                if (value != null) pairs.Add(key + "=" + value);
            }
            return string.Join("&", pairs);
        }

        private static string Value(int id, string xpath)
        {
            // The file is loaded fresh on each call. It returns null when the node or its VALUE
            // attribute is missing, which is how tests check that a node was removed.
            var doc = new XmlDocument();
            doc.Load(PathOf(id));
            return doc.SelectSingleNode(xpath)?.Attributes["VALUE"]?.Value;
        }

        // A new profile saved once from the editor with settings of every kind.
        private static int Saved()
        {
            int id = CreateNew("Saved");
            Assert.Equal("{\"d\":\"success\"}", Save(With(Site.EditorBody(Editor(id), "profileSettings"),
                ("win_ss_UnsafeEnable", "on"), ("win_ss_MaxScanFileSize", "2048"), ("win_ss_CleanLevel", "2"), ("win_lg_CloudMail", "a%40b.c%26d"),
                ("win_ui_LockPassword", "secret"), ("win_ra_RAClientPassword", "ra-secret"), ("win_ra_RAClientPort", "2222"),
                ("win_ex_Exclusion", Uri.EscapeDataString(@"C:\temp\*.log|D:\R&D\50%=half")), ("win_sched_Reset", "on"), ("win_sched_TriggerType", "3"),
                ("win_sched_TriggerSettings_Mon", "on"), ("win_sched_TriggerSettings_Fri", "on"), ("win_sched_TriggerSettings_Time", "720"),
                ("mac_od_av_scan_archive_timeout", "10"), ("mac_ra_racl_password", "mac-secret"), ("mac_ex_av_exclude", "/tmp/cache")) + "&win_ss_CleanLevel=2")); // a key posted twice is taken once
            return id;
        }

        [Fact]
        public void OpenListsTheProfilesGrantedToTheAdminsScope()
        {
            CreateNew("Mine");
            Foreign();
            string html = Site.Browser().Page(Page);
            // Searching only from the list's id onward keeps a "Mine" elsewhere in the page from
            // counting.
            Assert.Contains("<td>Mine</td>", html.Substring(html.IndexOf("id=\"pa_profileList\"")));
            Assert.DoesNotContain("Other scope", html);
        }

        [Fact]
        public void CreateProfileNewWritesAPlaceholderAndAnEmptyNameCreatesNothing()
        {
            int id = CreateNew("New");
            Assert.StartsWith(Folder, PathOf(id));
            Assert.Contains("<SOLVEREN />", File.ReadAllText(PathOf(id)));
            // A new profile's grant goes to scope 2, the admin's own scope in these tests.
            Assert.Equal("2", Site.Scalar("SELECT ScopeID FROM solveren.ConfigurationProfilesPermissions WHERE ProfileID = @p0", id).ToString());
            // An empty name answers 0. The count of 1 shows that only the profile from the line
            // above exists.
            Assert.Equal(0, Site.Browser().Call(Page, "CreateProfileNew", new { profileName = "", profileDescription = "" }).GetInt32());
            Assert.Equal(1L, Site.Scalar("SELECT count(*) FROM solveren.ConfigurationProfiles"));
        }

        [Fact]
        public void AnUploadedXmlFileIsKeptAndRegisteredAndAnythingElseOrAFileElsewhereIsNot()
        {
            // Posts the file as the multipart field "profile". The handler answers "error", or
            // else the path where it kept the file.
            string Upload(string content) => Site.Browser().PostAsync("SE_Profiles_Uploader.ashx", new MultipartFormDataContent
                { { new StringContent(content), "profile", "profile.xml" } }).Result.Content.ReadAsStringAsync().Result;
            int before = Directory.GetFiles(Folder).Length;
            // Malformed XML is refused and adds no file to the folder.
            Assert.Equal("error", Upload("not <xml"));
            Assert.Equal(before, Directory.GetFiles(Folder).Length);

            string path = Upload("<SOLVEREN><SECTION ID=\"1000105\" /></SOLVEREN>");
            Assert.Equal("<SOLVEREN><SECTION ID=\"1000105\" /></SOLVEREN>", File.ReadAllText(path));
            // CreateProfile registers a file that is already on disk and stores its path
            // unchanged.
            Assert.Equal(1, Site.Browser().Call(Page, "CreateProfile", new { profileName = "Uploaded", profileDescription = "", filePath = path }).GetInt32());
            Assert.Equal(path, Site.Scalar("SELECT ProfilePath FROM solveren.ConfigurationProfiles WHERE ProfileName = 'Uploaded'"));
            string elsewhere = Path.Combine(Site.Root, "src", "SOLVEREN", "dashparts", "profile.xml");
            // A path outside the profiles folder answers 0. The count then shows that no row was
            // added for it.
            Assert.Equal(0, Site.Browser().Call(Page, "CreateProfile", new { profileName = "Elsewhere", profileDescription = "", filePath = elsewhere }).GetInt32());
            Assert.Equal(1L, Site.Scalar("SELECT count(*) FROM solveren.ConfigurationProfiles"));
        }

        [Fact]
        public void CopyProfileCopiesTheFileUnderANewNameAndTheGrantsOfTheAdminsOwn()
        {
            int source = Saved();
            // profileID is a comma-terminated list. The second call uses a foreign source and
            // answers 0, so exactly one "Copy" row exists for the query below.
            Assert.Equal(1, Site.Browser().Call(Page, "CopyProfile", new { profileID = source + ",", profileName = "Copy", profileDescription = "" }).GetInt32());
            Assert.Equal(0, Site.Browser().Call(Page, "CopyProfile", new { profileID = Foreign() + ",", profileName = "Copy", profileDescription = "" }).GetInt32());
            int copy = Convert.ToInt32(Site.Scalar("SELECT ID FROM solveren.ConfigurationProfiles WHERE ProfileName = 'Copy'"));
            Assert.NotEqual(PathOf(source), PathOf(copy));
            Assert.Equal(File.ReadAllText(PathOf(source)), File.ReadAllText(PathOf(copy)));
            // The copy's grant is scope 2, the same grant a new profile gets.
            Assert.Equal("2", Site.Scalar("SELECT ScopeID FROM solveren.ConfigurationProfilesPermissions WHERE ProfileID = @p0", copy).ToString());
        }

        [Fact]
        public void DeleteProfileRemovesEachListedProfileOfTheAdminsScope()
        {
            int first = CreateNew("First"), second = CreateNew("Second"), kept = CreateNew("Kept"), other = Foreign();
            // With a foreign ID in the list the call still answers 1. Only First and Second lose
            // their rows and grants, while Kept and the foreign profile remain.
            Assert.Equal(1, Site.Browser().Call(Page, "DeleteProfile", new { profileID = first + "," + second + "," + other + "," }).GetInt32());
            Assert.Equal(new[] { "Kept", "Other scope" }, Site.Column("SELECT ProfileName FROM solveren.ConfigurationProfiles ORDER BY ID"));
            Assert.Equal(new[] { kept.ToString(), other.ToString() }, Site.Column("SELECT ProfileID FROM solveren.ConfigurationProfilesPermissions ORDER BY ProfileID"));
        }

        [Fact]
        public void TheEditorShowsEachSettingAsAPersonTypesIt()
        {
            int id = Saved();
            string editor = Editor(id);
            Assert.Contains($"name=\"profileID\" value=\"{id}\"", editor);
            // A ticked box renders "checked". An unticked one renders an empty slot, which is the
            // double space on the next line.
            Assert.Contains("name=\"win_ss_UnsafeEnable\" checked />", editor);
            Assert.Contains("name=\"win_ss_UnwantedEnable\"  />", editor);
            Assert.Contains("name=\"win_ss_MaxScanFileSize\" value=\"2048\"", editor);
            Assert.Contains("name=\"win_ss_CleanLevel\" value=\"2\"", editor);
            // Stored values come back HTML-encoded inside the value attribute, so & shows as
            // &amp;.
            Assert.Contains("name=\"win_lg_CloudMail\" value=\"a@b.c&amp;d\"", editor);
            // Saved passwords are shown as seven asterisks rather than their text. The Alt field
            // stays empty.
            Assert.Contains("name=\"win_ui_LockPassword\" value=\"*******\"", editor);
            Assert.Contains("name=\"win_ra_RAClientPassword\" value=\"*******\"", editor);
            Assert.Contains("name=\"win_ra_RAClientPasswordAlt\" value=\"\"", editor);
            Assert.Contains("name=\"win_ra_RAClientPort\" value=\"2222\"", editor);
            Assert.Contains("name=\"win_ex_Exclusion\" value=\"C:\\temp\\*.log|D:\\R&amp;D\\50%=half\"", editor);
            // data-unchecked="0" makes EditorBody post 0 for this box when it is unticked, instead
            // of leaving it out.
            Assert.Contains("name=\"win_sched_Reset\" data-unchecked=\"0\" checked />", editor);
            Assert.Contains("<option value=\"3\" selected>Weekly</option>", editor);
            Assert.Contains("name=\"win_sched_TriggerSettings_Mon\" checked />", editor);
            Assert.Contains("name=\"win_sched_TriggerSettings_Tues\"  />", editor);
            Assert.Contains("name=\"win_sched_TriggerSettings_Time\" value=\"720\"", editor);
            Assert.Contains("name=\"mac_od_av_scan_archive_timeout\" value=\"10\"", editor);
            Assert.Contains("name=\"mac_ra_racl_password\" value=\"*******\"", editor);
            Assert.Contains("name=\"mac_ex_av_exclude\" value=\"/tmp/cache\"", editor);
            // A non-numeric ID and a foreign profile both give the same error text.
            Assert.Equal("Error loading profile.", Site.Browser().Call(Page, "profileSelected", new { profileID = "x" }).GetString());
            Assert.Equal("Error loading profile.", Editor(Foreign()));
        }

        [Fact]
        public void SavingWritesEachSettingInItsNodeEncoded()
        {
            int id = Saved();
            string ss = "/SOLVEREN/SECTION[@ID='1000105']/SETTINGS/SCANNERS/SCANNER[@ID='1010102']/PROFILES/NODE[@TYPE='SUBNODE']/";
            Assert.Equal("1", Value(id, ss + "NODE[@NAME='UnsafeEnable']"));
            // Numbers are written as eight hex digits: 2048 becomes 00000800, and the port 2222
            // below becomes 000008AE.
            Assert.Equal("00000800", Value(id, ss + "NODE[@NAME='MaxScanFileSize']"));
            Assert.Equal("a@b.c&d", Value(id, Gui + "NODE[@NAME='CloudMail']"));
            Assert.Equal("000008AE", Value(id, Gui + "NODE[@NAME='RAClientPort']"));
            // The lock password is stored as a 64-character value, and no posted password text
            // appears anywhere in the file.
            Assert.Equal(64, Value(id, Gui + "NODE[@NAME='LockPassword']").Length);
            Assert.DoesNotContain("secret", File.ReadAllText(PathOf(id)));
            // The one posted exclusion field, split at '|', becomes two child nodes. Their
            // FullPath values rejoin to the original, so '&', '%' and '=' survive the round trip.
            Assert.Equal(@"C:\temp\*.log|D:\R&D\50%=half", string.Join("|", new[] { 1, 2 }.Select(i => Value(id, Gui + $"NODE[@NAME='Exclusions']/NODE[{i}]/NODE[@NAME='FullPath']"))));
            Assert.Equal("0", Value(id, Gui + "NODE[@NAME='Exclusions']/NODE[1]/NODE[@NAME='Flags']"));
            // For weekly with Mon and Fri ticked at time 720, the value is sixteen hex digits
            // whose last eight, 000002D0, are 720.
            Assert.Equal("00000110000002D0", Value(id, Gui + "NODE[@NAME='Scheduler']/TASK/NODE[@NAME='TriggerSettings']"));
            // The mac setting lives under section 2000104. The posted 10 appears as the leading 0A
            // of a twelve-digit value.
            Assert.Equal("0A0000000000", Value(id, "/SOLVEREN/SECTION[@ID='2000104']/SETTINGS/SCANNERS/SCANNER[@ID='2010100']/PROFILES/NODE[@TYPE='SUBNODE']/NODE[@NAME='av_scan_archive_timeout']"));
        }

        [Fact]
        public void SavingAnUnchangedEditorOrAnotherScopesProfileLeavesTheFileAsItWas()
        {
            int id = Saved(), other = Foreign();
            string before = File.ReadAllText(PathOf(id));
            // Re-posting exactly what the editor shows, masked passwords included, must leave the
            // file unchanged byte for byte, so the asterisks are not saved as a new password.
            Assert.Equal("{\"d\":\"success\"}", Save(Site.EditorBody(Editor(id), "profileSettings")));
            Assert.Equal(before, File.ReadAllText(PathOf(id)));
            // The same body with a foreign profileID answers error. The foreign file keeps the
            // placeholder that CreateProfileNew wrote.
            Assert.Equal("{\"d\":\"error\"}", Save(Site.EditorBody(Editor(id), "profileSettings").Replace("profileID=" + id, "profileID=" + other)));
            Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<SOLVEREN />", File.ReadAllText(PathOf(other)));
        }

        [Fact]
        public void AnUntickedBoxRemovesItsNodeAndAnEmptyPasswordRemovesTheLock()
        {
            int id = Saved();
            // Leaving out the box's pair and posting an empty password must remove both of their
            // nodes.
            Save(With(Site.EditorBody(Editor(id), "profileSettings"), ("win_ss_UnsafeEnable", null), ("win_ui_LockPassword", "")));
            Assert.Null(Value(id, "/SOLVEREN/SECTION[@ID='1000105']/SETTINGS/SCANNERS/SCANNER[@ID='1010102']/PROFILES/NODE[@TYPE='SUBNODE']/NODE[@NAME='UnsafeEnable']"));
            Assert.Null(Value(id, Gui + "NODE[@NAME='LockPassword']"));
        }

        [Fact]
        public void TheScheduledScanTaskIsAddedBesideAnotherTask()
        {
            // The file is written straight into the profiles folder so that CreateProfile accepts
            // its path.
            string path = Path.Combine(Folder, "test-other-task.xml");
            File.WriteAllText(path, "<SOLVEREN><SECTION ID=\"1000105\"><SETTINGS><PLUGINS><PLUGIN ID=\"1000600\"><PROFILES><NODE TYPE=\"SUBNODE\" NAME=\"@My profile\">" +
                "<NODE NAME=\"Scheduler\" TYPE=\"SUBNODE\"><TASK><NODE NAME=\"Name\" VALUE=\"OtherTask\" TYPE=\"STRING\" /><NODE NAME=\"TriggerType\" VALUE=\"1\" TYPE=\"DWORD\" /></TASK></NODE>" +
                "</NODE></PROFILES></PLUGIN></PLUGINS></SETTINGS></SECTION></SOLVEREN>");
            Assert.Equal(1, Site.Browser().Call(Page, "CreateProfile", new { profileName = "Other task", profileDescription = "", filePath = path }).GetInt32());
            // This is the only profile in the table, so the query reads its ID.
            int id = Convert.ToInt32(Site.Scalar("SELECT ID FROM solveren.ConfigurationProfiles"));
            Save(With(Site.EditorBody(Editor(id), "profileSettings"), ("win_sched_TriggerType", "3"), ("win_sched_TriggerSettings_Sun", "on"), ("win_sched_TriggerSettings_Time", "60")));
            // The existing task keeps its values, and the scheduled scan task is added as a second
            // TASK beside it. Its trailing 0000003C is the posted time, 60.
            Assert.Equal("1", Value(id, Gui + "NODE[@NAME='Scheduler']/TASK[NODE[@NAME='Name']/@VALUE='OtherTask']/NODE[@NAME='TriggerType']"));
            Assert.Equal("000004000000003C", Value(id, Gui + "NODE[@NAME='Scheduler']/TASK[NODE[@NAME='Name']/@VALUE='KaseyaSchedScan']/NODE[@NAME='TriggerSettings']"));
        }

        [Fact]
        public void ApplyConfigSendsOneConfigureTaskForTheEndpointsThatUseTheProfile()
        {
            int used = CreateNew("Used"), unused = CreateNew("Unused");
            int other = Foreign();
            // Endpoints 1 and 3 use the owned profile, endpoint 2 uses the foreign one, and the
            // "unused" profile has none.
            Site.Sql("INSERT INTO solveren.EndpointMetaData VALUES ('1', 'Used', @p0), ('3', 'Used', @p0), ('2', 'Other scope', @p1)", used, other);
            var browser = Site.Browser();
            // -3 is the answer for a foreign profile and for a non-numeric ID. 1 is the answer for
            // an owned profile, whether or not any endpoint uses it.
            Assert.Equal(-3, browser.Call(Page, "ApplyConfig", new { profileID = other.ToString() }).GetInt32());
            Assert.Equal(1, browser.Call(Page, "ApplyConfig", new { profileID = used.ToString() }).GetInt32());
            Assert.Equal(1, browser.Call(Page, "ApplyConfig", new { profileID = unused.ToString() }).GetInt32());
            Assert.Equal(-3, browser.Call(Page, "ApplyConfig", new { profileID = "x" }).GetInt32());
            // Only one task reaches the RA state: the calls for the unused profile and the refused
            // ones add none. That task names both endpoints and the profile's file path.
            var task = Assert.Single(Site.RaTasks());
            Assert.Equal("config", (string)task.Attribute("kind"));
            Assert.Equal(new[] { "1", "3" }, task.Elements("client").Select(c => (string)c.Attribute("id")));
            Assert.Equal(PathOf(used), task.Element("profile").Value);

            // Without the RA state file, applying the same profile answers -2.
            File.Delete(Site.RaState);
            Assert.Equal(-2, browser.Call(Page, "ApplyConfig", new { profileID = used.ToString() }).GetInt32());
        }
    }
}
