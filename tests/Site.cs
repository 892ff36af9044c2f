// The running site (README start command) and its database, as the tests reach them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    // Each test starts from the same data: three agents, the sample RA server, no profiles, tabs or preferences.
    public abstract class SiteTest
    {
        /// <summary>
        /// xUnit builds a new instance per test, so this runs before each one. Because every test
        /// shares these tables and files, the assembly turns off parallel runs.
        /// </summary>
        protected SiteTest()
        {
            // Empties every table the tests touch. It then reseeds one RA server setting at port
            // 2846, resets the session's filters and paging, and adds three agent labels and the
            // groups of scopes 2 and 9.
            Site.Sql(@"TRUNCATE solveren.AdminPrefs, solveren.DashboardTabs, solveren.DashboardParts, solveren.ConfigurationProfiles,
                solveren.ConfigurationProfilesPermissions, solveren.AlertProfiles, solveren.AlertProfilesPermissions, solveren.AlertProfilesActions,
                solveren.AlertProfilesTriggers, solveren.AlertProfilesMachineGroup, solveren.ClientData, solveren.EndpointMetaData,
                solveren.ThreatData, solveren.LicenseData, solveren.ServerSettings, dbo.vAgentLabel, dbo.machGroup;
                INSERT INTO solveren.ServerSettings (ServerAddress, ServerPort, ServerPassword) VALUES ('localhost', 2846, '');
                UPDATE dbo.appSession SET machineFilter = '', groupFilter = '', startRow = 1, rowPerPage = 30;
                INSERT INTO dbo.vAgentLabel VALUES (101, 'pc-sales-01.sales', 'pc-sales-01', 'sales', 1, 'alice'),
                    (102, 'pc-sales-02.sales', 'pc-sales-02', 'sales', 2, ''), (103, 'srv-files.office', 'srv-files', 'office', 0, '');
                INSERT INTO dbo.machGroup VALUES (2, 'office'), (2, 'sales'), (9, 'elsewhere');");
            // Overwriting resets the RA state file, so tasks written by an earlier test do not
            // carry over.
            File.Copy(Path.Combine(Site.Root, "stubs", "ra-server.xml"), Site.RaState, true);
        }
    }

    public static class Site
    {
        /// <summary>
        /// An environment variable overrides each setting, and local defaults are used otherwise.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("SECURITY_URL") ?? "http://127.0.0.1:8080";
        public static readonly string Db = Environment.GetEnvironmentVariable("SECURITY_DB") ?? "Host=127.0.0.1;Port=5432;Database=ksubscribers;Username=kaseya;Password=kaseya";
        public static readonly string Root = FindRoot(AppContext.BaseDirectory);
        public static string RaState => Path.Combine(Root, "src", "App_Data", "ra-server.xml");

        /// <summary>
        /// Walks up from the test binaries' folder until one holds start.sh. TrimEnd is needed
        /// because GetDirectoryName of a path ending in '/' returns that same folder.
        /// </summary>
        private static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "start.sh")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

        // A new browser: its own cookies, so its own ASP.NET session.
        public static HttpClient Browser() =>
            new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Url + "/SOLVEREN/") };

        // A browser whose first call refreshes the data from the RA server.
        public static HttpClient Refreshed(string page, string method)
        {
            var browser = Browser();
            // The refresh method answers "1" when it pulled the data. The same client keeps its
            // session cookie, so later page loads see that session's data.
            Assert.Equal("1", browser.Call(page, method, new { }).GetString());
            return browser;
        }

        public static string Page(this HttpClient browser, string page) => browser.GetStringAsync(page).Result;

        // A page method, as the pages' script calls it: POST Page.aspx/Method with JSON, answering {"d": result}.
        public static JsonElement Call(this HttpClient browser, string page, string method, object args)
        {
            // The arguments object is serialized as the JSON body.
            HttpResponseMessage response = browser.PostAsync(page + "/" + method, new StringContent(JsonSerializer.Serialize(args), Encoding.UTF8, "application/json")).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            // A failing status fails the test with the response body as its message.
            Assert.True(response.IsSuccessStatusCode, body);
            return JsonDocument.Parse(body).RootElement.GetProperty("d");
        }

        public static string Post(this HttpClient browser, string url, string body) =>
            browser.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;

        // A grid header click: the form posted back with the grid's Sort$column event.
        public static string SortBy(this HttpClient browser, string page, string html, string grid, string column)
        {
            // Collects every hidden input, such as view state, with a regex that expects the
            // attributes in the order type, name, id, value. Values are HTML-decoded because
            // FormUrlEncodedContent encodes them again.
            var fields = Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            fields["__EVENTTARGET"] = grid;
            fields["__EVENTARGUMENT"] = "Sort$" + column;
            return browser.PostAsync(page, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        }

        // The editor's fields as its script posts them: named fields of the class in order; an unticked box is left
        // out or sends its data-unchecked value; values URL-encoded.
        public static string EditorBody(string html, string cls)
        {
            var pairs = new List<string>();
            // Matches inputs and whole selects. Singleline lets a select's options span lines.
            // Group 1 holds an input's attributes and group 2 a select's, so joining them gives
            // whichever one matched.
            foreach (Match field in Regex.Matches(html, "<input\\b([^>]*)>|<select\\b([^>]*)>(.*?)</select>", RegexOptions.Singleline))
            {
                string attributes = field.Groups[1].Value + field.Groups[2].Value, name = Attribute(attributes, "name"), value = Attribute(attributes, "value") ?? "";
                if (!attributes.Contains("class=\"" + cls + "\"") || name == null) continue;
                if (field.Groups[2].Success)
                {
                    var options = Regex.Matches(field.Groups[3].Value, "<option(?: value=\"([^\"]*)\")?([^>]*)>([^<]*)");
                    // The selected option is used, or else the first. Its value attribute is
                    // taken, or else its text.
                    Match option = options.FirstOrDefault(o => Regex.IsMatch(o.Groups[2].Value, "\\bselected\\b")) ?? options.First();
                    value = option.Groups[1].Success ? option.Groups[1].Value : option.Groups[3].Value;
                }
                else if (Attribute(attributes, "type") == "checkbox")
                {
                    // A ticked box sends its value or "on". An unticked box sends its
                    // data-unchecked value, or is skipped when it has none.
                    if (Regex.IsMatch(attributes, "\\bchecked\\b")) value = Attribute(attributes, "value") ?? "on";
                    else if ((value = Attribute(attributes, "data-unchecked")) == null) continue;
                }
                value = WebUtility.HtmlDecode(value);
                pairs.Add(name + "=" + Uri.EscapeDataString(value));
            }
            return string.Join("&", pairs);
        }

        private static string Attribute(string attributes, string name)
        {
            // The lookbehind rejects a match preceded by a word character or '-', so "value" is
            // not found inside an attribute such as data-value.
            Match m = Regex.Match(attributes, "(?<![\\w-])" + name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>
        /// Runs the statement and discards any result.
        /// </summary>
        public static void Sql(string sql, params object[] values) => Scalar(sql, values);

        public static object Scalar(string sql, params object[] values) => Query(sql, values, command => command.ExecuteScalar());

        public static List<string> Column(string sql, params object[] values) => Query(sql, values, command =>
        {
            using var reader = command.ExecuteReader();
            var result = new List<string>();
            while (reader.Read()) result.Add(reader.IsDBNull(0) ? null : reader.GetValue(0).ToString());
            return result;
        });

        // SQL with its values as parameters @p0, @p1, ...
        private static T Query<T>(string sql, object[] values, Func<NpgsqlCommand, T> run)
        {
            // Each call opens and disposes its own connection.
            using var connection = new NpgsqlConnection(Db);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("p" + i, values[i]);
            return run(command);
        }

        // The RA server stand-in's state: its clients, threats and licences, and the tasks it has received.
        public static void RaServer(string elements) => File.WriteAllText(RaState, "<raserver>" + elements + "</raserver>");
        public static List<XElement> RaTasks() => XDocument.Load(RaState).Root.Elements("task").ToList();
    }
}
