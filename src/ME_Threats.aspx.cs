/*
 * Shows the threats for the machines in the current admin's filtered machine list in a paged,
 * sortable grid, and offers page methods for column preferences and a data refresh. Page_Load
 * resets per-page session state when arriving from another page and makes sure the admin has a
 * preferences row. It checks the remote server connection, then reads the threat view limited to
 * the filtered machines and adds a status-icon HTML column. The full sorted table goes into the
 * "threatData" session key, and only one page of it is bound to the grid. Sorting re-sorts that
 * session table, flips "sortDirection" and redirects so Page_Load rebuilds the grid.
 */
using Kaseya.DataAccess.ADO;
using Kaseya.Model.Session;
using System;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN
{
    public partial class ME_Threats : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Session keys are reset only when "currentPage" is missing or names another page, so
            // sort column and direction survive reloads and redirects of this page.
            if (Session["currentPage"] == null || Session["currentPage"].ToString() != "threats")
            {
                Session.Add("currentPage", "threats");
                Session.Add("threatData", null);
                Session.Add("sortColumn", "Date Occurred");
                Session.Add("sortDirection", "DESC");
            }

            AppSession currSession = ADOGateway.getAppSession();
            // Makes sure an AdminPrefs row exists for this admin, because ColumnDisplay only ever
            // UPDATEs or SELECTs that row and never inserts it.
            DataTable myAdminPrefsTable = ADOGateway.InvokeSimpleQuery("SELECT AdminID FROM solveren.AdminPrefs WHERE AdminID = '" + currSession.AdminId + "'");

            if (myAdminPrefsTable.Rows.Count == 0)
            {
                ADOGateway.Execute("INSERT INTO solveren.AdminPrefs (AdminID) VALUES ('" + currSession.AdminId + "')");
            }

            // The connection is opened only as a test and is closed at once on success. On failure
            // the message is written and Response.End stops the request, so nothing below runs.
            if (EBSCommonMethods.eraConnect() == false)
            {//no SOLVEREN Remote Administrator server is configured, please run the setup Wizard
                Response.Write("No SOLVEREN Remote Administrator server is configured, or unable to connect to server. Please run the setup wizard!");
                Response.End();
                return;
            }
            else
            {
                EBSCommonMethods.eraDisconnect();
            }


            // The stored procedure fills the InputOutput @tableName parameter (up to 100
            // characters) with the name of a table holding this session's filtered agents. Its
            // value is spliced into the threat query below.
            System.Data.Common.DbParameter[] dbParameters =
            {
                Kaseya.Commons.DataAccess.ADO.ADOGateway.CreateParameter("@sessionID", DbType.Int32, ParameterDirection.Input, currSession.AppSessionId),
                Kaseya.Commons.DataAccess.ADO.ADOGateway.CreateParameter("@tableName", DbType.String, 100, ParameterDirection.InputOutput, "")
            };
            int retval = Kaseya.Commons.DataAccess.ADO.ADOGateway.ExecuteScalarIntSProc("dbo.sp_GetFilteredMachineList", dbParameters);

            if (retval == 0)
            {//success

                // startRow and rowPerPage come from the session's appSession row and are passed
                // unchanged to getSubsetOfDataTable to pick the visible page.
                int lowIndex = Kaseya.DataAccess.ADO.ADOGateway.ExecuteScalarInt("SELECT startRow FROM dbo.appSession WHERE appSessionId = " + currSession.AppSessionId);
                int rowPerPage = Kaseya.DataAccess.ADO.ADOGateway.ExecuteScalarInt("SELECT rowPerPage FROM dbo.appSession WHERE appSessionId = " + currSession.AppSessionId);

                // The LEFT JOIN keeps every threat row even when an agent has no label row, and
                // the IN subquery limits rows to agents in the filtered table.
                string sql = "SELECT * FROM solveren.vClientThreatData a LEFT JOIN dbo.vAgentLabel b ON a.agentGuid = b.agentGuid WHERE a.agentGuid IN (SELECT agentGuid FROM " + dbParameters[1].Value.ToString() + ")";

                DataTable dt_threatData = Kaseya.DataAccess.ADO.ADOGateway.InvokeSimpleQuery(sql);
                if (dt_threatData != null && dt_threatData.Rows.Count > 0)
                {
                    // The added column is untyped (string). Each row gets the HTML built by
                    // getIcon before sorting, so the icon travels with its row into the session
                    // table.
                    dt_threatData.Columns.Add("statusIcon");

                    foreach (DataRow dr in dt_threatData.Rows)
                    {
                        dr["statusIcon"] = getIcon(dr);
                    }


                    // Sorting uses the column and direction saved in session, so a redirect from
                    // gv_threats_Sorting ends with the grid in the newly chosen order.
                    Session.Add("threatData", EBSCommonMethods.sortDataTable(dt_threatData, Session["sortColumn"].ToString(), Session["sortDirection"].ToString()));

                    DataTable data_session = (DataTable)Session["threatData"];

                    gv_threats.DataSource = EBSCommonMethods.getSubsetOfDataTable(data_session, lowIndex, rowPerPage);
                    gv_threats.DataBind();

                    // HeaderRow is set only after a bind with at least one row, which this branch
                    // guarantees. Moving it into a thead section makes the grid render a proper
                    // table header.
                    gv_threats.HeaderRow.TableSection = TableRowSection.TableHeader;
                }
                else
                {
                    // When no rows come back, the page shows only this text and the grid is never
                    // bound.
                    Response.Write("No threats found");
                    Response.End();
                }
            }
        }

        /// <summary>
        /// Page method that stores or reads the admin's visible threat columns as one comma-joined
        /// string. For "set", ["Date","Name"] is saved as "Date,Name," with a trailing comma. For
        /// "get", it returns the stored text, or "" when no row exists. Any other action, or "set"
        /// with null values, returns "" without touching the database.
        /// </summary>
        [WebMethod]
        public static string ColumnDisplay(string action, string[] values = null)
        {
            string toReturn = "";
            AppSession currSession = ADOGateway.getAppSession();
            if (action == "set" && values != null)
            {
                foreach (string value in values)
                {
                    toReturn += value + ",";
                }


                // Single quotes in the joined values are doubled so they stay inside the SQL
                // string literal.
                Kaseya.DataAccess.ADO.ADOGateway.Execute("UPDATE solveren.AdminPrefs SET me_threat_columns = '" + toReturn.Replace("'", "''") + "' WHERE AdminID = '" + currSession.AdminId + "'");
            }
            else if (action == "get")
            {
                DataTable myTable = Kaseya.DataAccess.ADO.ADOGateway.InvokeSimpleQuery("SELECT me_threat_columns FROM solveren.AdminPrefs WHERE AdminID = '" + currSession.AdminId + "'");
                if (myTable.Rows.Count > 0)
                {
                    toReturn = myTable.Rows[0]["me_threat_columns"].ToString();
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Page method that returns "1" when refreshData completes and "0" when it throws any
        /// exception. The caller sees no error details.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static string refreshThreatData()
        {
            try
            {
                EBSCommonMethods.refreshData();
                return "1";
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Builds the status-icon HTML for one agent row by switching on the text of its "online"
        /// column: "0", "1", "2", "198", or anything else. The "1" and "2" cases also check whether
        /// currentLogin is non-empty. A DBNull online value turns into "" and falls to the default
        /// stop_checkin icon, and a DBNull currentLogin counts as nobody logged in. For example,
        /// online "1" with an empty currentLogin gives go.gif. Every branch wraps the image in the
        /// same span: clicking it launches the client app for agentGuid, and hovering the image
        /// calls enterIcon with that guid.
        /// </summary>
        protected static string getIcon(DataRow agentData)
        {
            string icon = "";
            switch (agentData["online"].ToString())
            {
                case "0":
                    icon += "<span onmouseout='exitIcon();' onclick='hideAgentDash(); parent.Kaseya.web.widgets.form.field.KStatus.launchClientApp(event, " + agentData["agentGuid"].ToString() + ");' style='white-space:nowrap'>";
                    icon += "<img onmouseover='enterIcon(\"" + agentData["agentGuid"].ToString() + "\", this)' onmouseout='exitIcon()' onclick='hideAgentDash();' src='/vsaPres/App_Themes/0/images/SIZE16/General/stop_offline.gif' />";
                    icon += "</span>";
                    break;

                case "1":
                    if (agentData["currentLogin"].ToString().Length > 0)
                    {//Signed in and online
                        icon += "<span onmouseout='exitIcon();' onclick='hideAgentDash(); parent.Kaseya.web.widgets.form.field.KStatus.launchClientApp(event, " + agentData["agentGuid"].ToString() + ");' style='white-space:nowrap'>";
                        icon += "<img onmouseover='enterIcon(\"" + agentData["agentGuid"].ToString() + "\", this)' onmouseout='exitIcon()' onclick='hideAgentDash();' src='/vsaPres/App_Themes/0/images/SIZE16/General/go_login.gif' />";
                        icon += "</span>";
                    }
                    else
                    {//Online but nobody logged in
                        icon += "<span onmouseout='exitIcon();' onclick='hideAgentDash(); parent.Kaseya.web.widgets.form.field.KStatus.launchClientApp(event, " + agentData["agentGuid"].ToString() + ");' style='white-space:nowrap'>";
                        icon += "<img onmouseover='enterIcon(\"" + agentData["agentGuid"].ToString() + "\", this)' onmouseout='exitIcon()' onclick='hideAgentDash();' src='/vsaPres/App_Themes/0/images/SIZE16/General/go.gif'>";
                        icon += "</span>";
                    }
                    break;

                case "2":
                    if (agentData["currentLogin"].ToString().Length > 0)
                    {//Signed in and not responding
                        icon += "<span onmouseout='exitIcon();' onclick='hideAgentDash(); parent.Kaseya.web.widgets.form.field.KStatus.launchClientApp(event, " + agentData["agentGuid"].ToString() + ");' style='white-space:nowrap'>";
                        icon += "<img onmouseover='enterIcon(\"" + agentData["agentGuid"].ToString() + "\", this)' onmouseout='exitIcon()' onclick='hideAgentDash();' src='/vsaPres/App_Themes/0/images/SIZE16/General/go_login_idle.gif' />";
                        icon += "</span>";
                    }
                    else
                    {//Not responding and nobody logged in
                        icon += "<span onmouseout='exitIcon();' onclick='hideAgentDash(); parent.Kaseya.web.widgets.form.field.KStatus.launchClientApp(event, " + agentData["agentGuid"].ToString() + ");' style='white-space:nowrap'>";
                        icon += "<img onmouseover='enterIcon(\"" + agentData["agentGuid"].ToString() + "\", this)' onmouseout='exitIcon()' onclick='hideAgentDash();' src='/vsaPres/App_Themes/0/images/SIZE16/General/go.gif' />";
                        icon += "</span>";
                    }
                    break;

                case "198":
                    icon += "<span onmouseout='exitIcon();' onclick='hideAgentDash(); parent.Kaseya.web.widgets.form.field.KStatus.launchClientApp(event, " + agentData["agentGuid"].ToString() + ");' style='white-space:nowrap'>";
                    icon += "<img onmouseover='enterIcon(\"" + agentData["agentGuid"].ToString() + "\", this)' onmouseout='exitIcon()' onclick='hideAgentDash();' src='/vsaPres/App_Themes/0/images/SIZE16/General/SymbolStop2.png' />";
                    icon += "</span>";
                    break;

                default:
                    icon += "<span onmouseout='exitIcon();' onclick='hideAgentDash(); parent.Kaseya.web.widgets.form.field.KStatus.launchClientApp(event, " + agentData["agentGuid"].ToString() + ");' style='white-space:nowrap'>";
                    icon += "<img onmouseover='enterIcon(\"" + agentData["agentGuid"].ToString() + "\", this)' onmouseout='exitIcon()' onclick='hideAgentDash();' src='/vsaPres/App_Themes/0/images/SIZE16/General/stop_checkin.gif' />";
                    icon += "</span>";
                    break;
            }

            return icon;
        }

        /// <summary>
        /// Does nothing when no threat table is cached in session. Otherwise it re-sorts the cached
        /// table, records the new sort column, and redirects to the same URL so the grid is rebuilt
        /// by a fresh Page_Load rather than bound during this postback.
        /// </summary>
        protected void gv_threats_Sorting(object sender, GridViewSortEventArgs e)
        {
            if (Session["threatData"] != null)
            {
                DataTable data_session = (DataTable)Session["threatData"];
                // getSortDirectionString toggles the stored direction on every call, so the
                // direction flips on each sort event, even when a different column is chosen.
                data_session = EBSCommonMethods.sortDataTable(data_session, e.SortExpression, getSortDirectionString());

                Session.Add("sortColumn", e.SortExpression);
                Session["threatData"] = data_session;

                Response.Redirect(Request.RawUrl);
            }
        }
        /// <summary>
        /// Flips the session "sortDirection" between "ASC" and "DESC", stores the new value and
        /// returns it. When the key is null it is set to "ASC". Any other stored text is left as it
        /// is and returned unchanged.
        /// </summary>
        private string getSortDirectionString()
        {
            if (Session["sortDirection"] == null)
            {
                Session["sortDirection"] = "ASC";
            }
            else
            {
                if (Session["sortDirection"].ToString() == "ASC")
                {
                    Session["sortDirection"] = "DESC";
                    return Session["sortDirection"].ToString();
                }
                else
                {
                    if (Session["sortDirection"].ToString() == "DESC")
                    {
                        Session["sortDirection"] = "ASC";
                        return Session["sortDirection"].ToString();
                    }
                }
            }

            return Session["sortDirection"].ToString();
        }
    }
}
