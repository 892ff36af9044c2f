/*
 * Serves a dashboard page and page methods that let the session's admin manage tabs and the parts
 * placed on them. Loading the page scans the dashparts folder and maps each .aspx file to its
 * title. Rendering a tab is handed to a template class, while adding and deleting go straight to
 * the DashboardTabs and DashboardParts tables. Each write needs a positive AdminId from the app
 * session, and adding a part or deleting a tab or part only touches tabs whose AdminID matches
 * that session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.IO;
using System.Text.RegularExpressions;

using System.Security.AccessControl;

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN
{
    public partial class ME_Dashboard : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            loadDashParts();
        }

        /// <summary>
        /// Maps each path, such as "dashparts/cpu.aspx", to its page title, or to "No Title
        /// Specified" when no title matches; only the top folder is scanned, so file names are
        /// distinct and Add cannot hit a duplicate key.
        /// </summary>
        protected static Dictionary<string, string> loadDashParts()
        {

            Dictionary<string, string> foundParts = new Dictionary<string, string>();

            // MapPath resolves against the current request, so this runs only while
            // HttpContext.Current is set.
            String dashPartsFolder = HttpContext.Current.Server.MapPath("dashparts/");


            string[] partsAvailable = Directory.EnumerateFiles(dashPartsFolder, "*.aspx")
                                            .ToArray();

            foreach (string file in partsAvailable)
            {
                String dashPartContent = File.ReadAllText(file);
                String title = "No Title Specified";
                String fullPath = "dashparts/" + Path.GetFileName(file);

                // The lazy group with surrounding \s* trims spaces, so "<title>  CPU Load
                // </title>" yields "CPU Load"; since . skips newlines, a title split across lines
                // does not match.
                var titleMatch = Regex.Match(dashPartContent, @"<title>\s*(.+?)\s*</title>");
                if (titleMatch.Success)
                {
                    title = titleMatch.Groups[1].Value;                    
                }

                foundParts.Add(fullPath, title);
            }

            return foundParts;

        }
        [System.Web.Services.WebMethod]
        public static String loadDashboard(string tabId = "0")
        {

            // getDashValues must run before TransformText, which renders the markup returned to
            // the caller.
            ME_Dashboard_Template tmpls = new ME_Dashboard_Template();

            tmpls.getDashValues(tabId);

            return tmpls.TransformText();

        }

        [System.Web.Services.WebMethod]
        public static void addTab(String tabName)
        {
            // An empty or null name adds nothing; the name is stored HTML-encoded, so "A&B" is
            // saved as "A&amp;B".
            if (!String.IsNullOrEmpty(tabName))
            {
                tabName = HttpUtility.HtmlEncode(tabName);
                Kaseya.Model.Session.AppSession appSession = Kaseya.DataAccess.ADO.ADOGateway.getAppSession();
                // A session whose AdminId is zero or below skips the insert.
                if (appSession.AdminId > 0)
                {
                    Kaseya.DataAccess.ADO.ADOGateway.Execute(@"INSERT INTO solveren.DashboardTabs (AdminID,tabName) VALUES ('" + appSession.AdminId + "','" + tabName + "')");
                }
            }
        }
        [System.Web.Services.WebMethod]
        public static void addPart(String tabId, String URL)
        {
            if ((!String.IsNullOrEmpty(tabId)) && (!String.IsNullOrEmpty(URL)))
            {
                tabId = HttpUtility.HtmlEncode(tabId);
                URL = HttpUtility.HtmlEncode(URL);
                int tabNumber;
                // Encoding leaves digits as they are, so a numeric id still parses; a value like
                // "abc" returns with no change.
                if (!int.TryParse(tabId, out tabNumber))
                {
                    return;
                }
                // The parameterised lookup returns a row only when the tab belongs to this admin;
                // with zero rows the insert is skipped.
                Kaseya.Model.Session.AppSession appSession = Kaseya.DataAccess.ADO.ADOGateway.getAppSession();
                //Only into one of the admin's own tabs
                if (appSession.AdminId > 0 && Kaseya.Commons.DataAccess.ADO.ADOGateway.FillDataTable("SELECT tabID FROM solveren.DashboardTabs WHERE AdminID = @AdminID AND tabID = @tabID",
                    Kaseya.Commons.DataAccess.ADO.ADOGateway.CreateParameter("@AdminID", DbType.Int32, ParameterDirection.Input, appSession.AdminId),
                    Kaseya.Commons.DataAccess.ADO.ADOGateway.CreateParameter("@tabID", DbType.Int32, ParameterDirection.Input, tabNumber)).Rows.Count > 0)
                {
                    Kaseya.DataAccess.ADO.ADOGateway.Execute(@"INSERT INTO solveren.DashboardParts (tabID,URL) VALUES (" + tabNumber + ",'" + URL + "')");
                }
            }
        }

        [System.Web.Services.WebMethod]
        public static void deleteTab(String tabId)
        {
            if (!String.IsNullOrEmpty(tabId))
            {
                tabId = HttpUtility.HtmlEncode(tabId);
                int tabNumber;
                if (!int.TryParse(tabId, out tabNumber))
                {
                    return;
                }
                Kaseya.Model.Session.AppSession appSession = Kaseya.DataAccess.ADO.ADOGateway.getAppSession();
                if (appSession.AdminId > 0)
                {
                    // Parts are removed before their tab so no part row is left pointing at a
                    // deleted tab; the subquery limits both deletes to this admin's tab, so
                    // another admin's tab id deletes nothing.
                    Kaseya.DataAccess.ADO.ADOGateway.Execute(@"DELETE FROM solveren.DashboardParts WHERE tabId IN (SELECT tabId FROM solveren.DashboardTabs WHERE AdminID = '" + appSession.AdminId + "' and tabId = " + tabNumber + ")");
                    Kaseya.DataAccess.ADO.ADOGateway.Execute(@"DELETE FROM solveren.DashboardTabs WHERE AdminID = '" + appSession.AdminId + "' and tabId = " + tabNumber);
                }
            }
        }

        [System.Web.Services.WebMethod]
        public static void deletePart(String partId)
        {
            if (!String.IsNullOrEmpty(partId))
            {
                partId = HttpUtility.HtmlEncode(partId);
                int partNumber;
                if (!int.TryParse(partId, out partNumber))
                {
                    return;
                }
                Kaseya.Model.Session.AppSession appSession = Kaseya.DataAccess.ADO.ADOGateway.getAppSession();
                if (appSession.AdminId > 0)
                {
                    // The part is deleted only when its tab belongs to this admin; an id that
                    // matches nothing deletes zero rows without any error.
                    Kaseya.DataAccess.ADO.ADOGateway.Execute(@"DELETE FROM solveren.DashboardParts WHERE tabId IN (SELECT tabId FROM solveren.DashboardTabs WHERE AdminID = '" + appSession.AdminId + "') AND partId = " + partNumber);
                }
            }
        }
    }
}
