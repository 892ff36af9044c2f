/*
 * Checks that each main page opens with its key control after the endpoints' client data is
 * refreshed in the same session. It also checks that with no RA server configured, the endpoints
 * and threats pages return only the setup-wizard message.
 */
using Xunit;

namespace Security.Tests
{
    public class SiteTests : SiteTest
    {
        [Fact]
        public void EveryPageOpensWithItsControls()
        {
            var browser = Site.Browser();
            Assert.Equal("1", browser.Call("ME_Endpoints.aspx", "refreshClientData", new { }).GetString());
            Assert.Contains("id=\"dashPart\"", browser.Page("ME_Dashboard.aspx"));
            string endpoints = browser.Page("ME_Endpoints.aspx");
            Assert.Contains("id=\"gv_manageendpoints\"", endpoints);
            Assert.Contains("id=\"ddl_config\"", endpoints);
            Assert.Contains("id=\"gv_threats\"", browser.Page("ME_Threats.aspx"));
            Assert.Contains("id=\"pa_alertView\"", browser.Page("SE_Alerts.aspx"));
            Assert.Contains("id=\"pa_profileView\"", browser.Page("SE_Profiles.aspx"));
        }

        [Fact]
        public void WithoutAnRaServerTheClientPagesAskForTheSetupWizard()
        {
            // Removing the only ServerSettings row leaves no server configured.
            Site.Sql("DELETE FROM solveren.ServerSettings");
            const string message = "No SOLVEREN Remote Administrator server is configured, or unable to connect to server. Please run the setup wizard!";
            Assert.Equal(message, Site.Browser().Page("ME_Endpoints.aspx"));
            Assert.Equal(message, Site.Browser().Page("ME_Threats.aspx"));
        }
    }
}
