/*
 * Serves a page that lists managed endpoints in a grid and exposes static page methods that start
 * remote tasks on selected endpoints. On load it makes sure the admin has a preference row, probes
 * the remote administration server, fills the profile dropdown with profiles in the admin's scope,
 * and binds one page of endpoint rows cached in session state. The cache is rebuilt only on a
 * non-postback request, and only when it is empty, the server's LastRefresh is newer than the
 * cache time, or the machine, group or view filter changed. The scan, update and config methods
 * each parse comma-separated client IDs into a native client list, submit one task, and free their
 * native handles before disconnecting. Sorting reorders the cached table and redirects, so
 * Page_Load binds the sorted rows.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using com.calsabex.era.api.wrapper;
using System.Data.Common;
using System.Data;
using System.Web.Services;
using System.Globalization;
using Kaseya.DataAccess.ADO;
using Kaseya.Model.Session;

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN
{
    public partial class ME_Endpoints : System.Web.UI.Page
    {
        /// <summary>
        /// Set once per page instance from the current app session, it supplies the admin ID,
        /// scope, app session ID and filters used in Page_Load. Static page methods cannot reach
        /// it, which is why ColumnDisplay fetches its own session.
        /// </summary>
        private AppSession appSession = ADOGateway.getAppSession();

        protected void Page_Load(object sender, EventArgs e)
        {
            // The "currentPage" marker ties the cached session state to this page. Arriving from
            // another page resets the cache and the sort state, and Session.Add overwrites any
            // existing key.
            if (Session["currentPage"] == null || Session["currentPage"].ToString() != "clients")
            {
                Session.Add("currentPage", "clients");
                // A null cache forces the rebuild branch on the first non-postback load.
                Session.Add("endpointData", null);
                Session.Add("sortColumn", "displayName");
                Session.Add("sortDirection", "ASC");
            }

            // Creates the admin's preference row when it is missing. Without it, ColumnDisplay's
            // UPDATE would match no row and its "get" would return an empty string.
            DataTable adminPrefs = ADOGateway.InvokeSimpleQuery("SELECT AdminID FROM solveren.AdminPrefs WHERE AdminID = '" + appSession.AdminId.ToString() + "'");
            if (adminPrefs.Rows.Count == 0)
            {
                ADOGateway.Execute("INSERT INTO solveren.AdminPrefs (AdminID) VALUES ('" + appSession.AdminId.ToString() + "')");
            }

            // The connection is only a probe and is closed right after. When it fails, the page
            // writes a message and stops, and the return keeps the rest of the load from running.
            if (!EBSCommonMethods.eraConnect())
            {
                Response.Write("No SOLVEREN Remote Administrator server is configured, or unable to connect to server. Please run the setup wizard!");
                Response.End();
                return;
            }
            EBSCommonMethods.eraDisconnect();
            EBSCommonMethods.populateLicenseData();

            //bind dropdown options
            DataTable profiles = ADOGateway.InvokeSimpleQuery("SELECT * FROM solveren.ConfigurationProfiles WHERE ID IN (SELECT ProfileID FROM solveren.ConfigurationProfilesPermissions WHERE ScopeID = " + appSession.AdminScopeStr + ")");
            // The dropdown shows ProfileName and carries the profile ID as its value, which is the
            // numeric form ApplyConfig parses.
            ddl_config.DataSource = profiles;
            ddl_config.DataTextField = "ProfileName";
            ddl_config.DataValueField = "ID";
            ddl_config.DataBind();

            // The paging window is read from the app session row: startRow and rowPerPage select
            // the slice handed to getSubsetOfDataTable at the end of the load.
            int pageStartRow = ADOGateway.ExecuteScalarInt("SELECT startRow FROM dbo.appSession WHERE appSessionId = " + appSession.AppSessionId);
            int pageRowsPerPage = ADOGateway.ExecuteScalarInt("SELECT rowPerPage FROM dbo.appSession WHERE appSessionId = " + appSession.AppSessionId);
            string machineFilter = appSession.MachineFilter;
            string machineGroupFilter = appSession.GroupFilter;
            int viewIDFilter = appSession.ViewId;
            // A value above zero marks the cache as stale. It starts at zero, so the cache is kept
            // unless one of the checks below raises it.
            int timeEval = 0;

            DateTime serverSessionDT;
            DataTable lastrefresh = ADOGateway.InvokeSimpleQuery("SELECT TOP 1 LastRefresh FROM solveren.ServerSettings");
            // The times are compared only when a refresh time exists, a cache time exists and the
            // value parses. DateTime.Compare is positive when the server refresh is later, e.g. a
            // LastRefresh of 10:05 against a cache time of 10:00 gives 1 and triggers a rebuild.
            if (lastrefresh.Rows.Count == 1 && Session["sessionTime"] != null && DateTime.TryParse(lastrefresh.Rows[0]["LastRefresh"].ToString(), out serverSessionDT))
            {
                timeEval = DateTime.Compare(serverSessionDT, (DateTime)Session["sessionTime"]);
            }
            // A changed machine filter forces a rebuild. The new value is stored so the next
            // request does not rebuild again for the same filter.
            if (Session["filterMachName"] == null || Session["filterMachName"].ToString() != machineFilter)
            {
                timeEval = 1;
                Session.Add("filterMachName", machineFilter);
            }
            if (Session["filterMachGroup"] == null || Session["filterMachGroup"].ToString() != machineGroupFilter)
            {
                timeEval = 1;
                Session.Add("filterMachGroup", machineGroupFilter);
            }
            // The view ID is compared as a string because that is the form kept in session.
            if (Session["filterView"] == null || Session["filterView"].ToString() != viewIDFilter.ToString())
            {
                timeEval = 1;
                Session.Add("filterView", viewIDFilter.ToString());
            }
            // Emits the staleness value inside an HTML comment in the response.
            Response.Write("<!-- " + timeEval + " -->");
            // Postbacks never rebuild and reuse whatever is cached. The sort handler's redirect
            // arrives as a fresh GET, so that request can still rebuild if the data is stale.
            if (this.IsPostBack == false)
            {
                if (Session["endpointData"] == null || timeEval > 0)
                {
                    Response.Write("<!--Session is new, or has expired. Refreshing Data-->");
                    // The stored procedure takes the app session ID and returns, through the
                    // InputOutput parameter of up to 100 characters, the name of a table holding
                    // the filtered agent list.
                    DbParameter[] parameters = {
                        Kaseya.Commons.DataAccess.ADO.ADOGateway.CreateParameter("@sessionID", DbType.Int32, ParameterDirection.Input, appSession.AppSessionId),
                        Kaseya.Commons.DataAccess.ADO.ADOGateway.CreateParameter("@tableName", DbType.String, 100, ParameterDirection.InputOutput, "")
                    };
                    int result = Kaseya.Commons.DataAccess.ADO.ADOGateway.ExecuteScalarIntSProc("dbo.sp_GetFilteredMachineList", parameters);
                    // The cache is rebuilt only when the procedure returns 0 and names a table.
                    // Otherwise the session data stays as it was and can remain null, in which
                    // case no grid is bound.
                    if (result == 0 && !String.IsNullOrEmpty(parameters[1].Value.ToString()))
                    {
                        // The RIGHT JOIN keeps every agent label row, so agents with no client
                        // data still appear, with null client columns.
                        string query = "SELECT * FROM solveren.vClientData a RIGHT JOIN dbo.vAgentLabel b ON a.agentGuid = b.agentGuid WHERE b.agentGuid IN (SELECT agentGuid FROM " + parameters[1].Value.ToString() + ")";
                        DataTable dataTable = ADOGateway.InvokeSimpleQuery(query);
                        // An empty result ends the response with a message instead of rendering
                        // the grid.
                        if (dataTable == null || dataTable.Rows.Count < 1)
                        {
                            Response.Write("No clients found.");
                            Response.End();
                            return;
                        }

                        // The statusIcon column holds the HTML built by getIcon. It is added
                        // before sorting, so each icon stays on its own row.
                        dataTable.Columns.Add("statusIcon");
                        foreach (DataRow endpoint in dataTable.Rows)
                        {
                            endpoint["statusIcon"] = getIcon(endpoint);
                        }

                        // Reapplies the saved sort so a rebuild keeps the user's order.
                        // sortDirection is set alongside sortColumn when the page state is first
                        // created.
                        if (Session["sortColumn"] != null && !String.IsNullOrEmpty(Session["sortColumn"].ToString()))
                        {
                            Session.Add("endpointData", EBSCommonMethods.sortDataTable(dataTable, Session["sortColumn"].ToString(), Session["sortDirection"].ToString()));
                        }
                        else
                        {
                            Session.Add("endpointData", dataTable);
                        }
                        // Records when the cache was built, which the next load compares with the
                        // server's LastRefresh.
                        Session.Add("sessionTime", DateTime.UtcNow);
                    }
                }
            }
            // Binds on every request, including postbacks, from the cached table paged by the
            // window read above.
            if (Session["endpointData"] != null)
            {
                DataTable dataTable = (DataTable)Session["endpointData"];
                gv_manageendpoints.DataSource = EBSCommonMethods.getSubsetOfDataTable(dataTable, pageStartRow, pageRowsPerPage);
                gv_manageendpoints.DataBind();
                // Makes the header row render inside a thead element.
                gv_manageendpoints.HeaderRow.TableSection = TableRowSection.TableHeader;
            }
        }

        /// <summary>
        /// Returns 1 when the scan task is submitted, and 0 when the server connection fails, any
        /// ID is not an unsigned integer, or the task call throws. A trailing comma is trimmed, so
        /// "12,15," yields "12" and "15". An empty string yields one empty entry, which fails to
        /// parse and returns 0.
        /// </summary>
        [WebMethod]
        public static int startScan(string clientIDs)
        {
            if (EBSCommonMethods.eraConnect())
            {
                IntPtr clidList = client.clientList.New();

                clientIDs = clientIDs.TrimEnd(',');
                string[] values = clientIDs.Split(',');
                foreach (var mem in values)
                {
                    uint clientID;
                    // On a bad ID the partly built list is freed and the connection closed before
                    // returning, because the try/finally below has not been entered yet.
                    if (!UInt32.TryParse(mem, out clientID)) { client.clientList.Delete(clidList); connection.Disconnect(); return 0; }
                    client.clientList.AddClient(clidList, clientID);
                }
                IntPtr tp = task.taskParams.New();
                task.taskParams.SetName(tp, "Scan Specified Endpoints");
                task.taskParams.SetDescription(tp, "Scan task created by Kaseya");

                // Builds one scan setup per platform. Windows uses the smart profile over five
                // target kinds, the two Linux setups target "/", and the mobile setup targets
                // local memory. All four are passed to a single task.Scan call.
                IntPtr scanWindows = task.scanWindows.New();
                task.scanWindows.SetProfile(scanWindows, com.calsabex.era.api.Structures.Api.Era_ScanProfile.ERA_SCAN_PROFILE_SMART);
                task.scanWindows.AddTarget(scanWindows, com.calsabex.era.api.Structures.Api.Era_Target_Windows.ERA_TARGET_LOCAL_DRIVES);
                task.scanWindows.AddTarget(scanWindows, com.calsabex.era.api.Structures.Api.Era_Target_Windows.ERA_TARGET_REMOVABLE_MEDIA);
                task.scanWindows.AddTarget(scanWindows, com.calsabex.era.api.Structures.Api.Era_Target_Windows.ERA_TARGET_OPTICAL_MEDIA);
                task.scanWindows.AddTarget(scanWindows, com.calsabex.era.api.Structures.Api.Era_Target_Windows.ERA_TARGET_SHARED_FOLDERS);
                task.scanWindows.AddTarget(scanWindows, com.calsabex.era.api.Structures.Api.Era_Target_Windows.ERA_TARGET_PATH);

                IntPtr scanLinux = task.scanLinux.New();
                task.scanLinux.SetProfile(scanLinux, com.calsabex.era.api.Structures.Api.Era_ScanProfile.ERA_SCAN_PROFILE_SMART);
                task.scanLinux.AddTarget(scanLinux, "/");

                IntPtr scanLinux3 = task.scanLinux3.New();
                task.scanLinux3.AddTarget(scanLinux3, "/");

                IntPtr scanMobile = task.scanMobile.New();
                task.scanMobile.AddTarget(scanMobile, com.calsabex.era.api.Structures.Api.Era_Target_Mobile.ERA_TARGET_LOCAL_MEMORY);
                // The catch returns 0, but the finally still runs, so every handle is freed and
                // the connection closed on both success and failure.
                try
                {
                    task.Scan(scanWindows, scanLinux3, scanLinux, scanMobile, 1, clidList, tp);
                }
                catch
                {
                    return 0;
                }
                finally
                {
                    task.taskParams.Delete(tp);
                    task.clientList.Delete(clidList);
                    task.scanWindows.Delete(scanWindows);
                    task.scanLinux.Delete(scanLinux);
                    task.scanLinux3.Delete(scanLinux3);
                    task.scanMobile.Delete(scanMobile);
                    connection.Disconnect();
                }
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns "1" when the refresh completes without throwing and "0" on any exception.
        /// </summary>
        [WebMethod]
        public static string refreshClientData()
        {
            try {
                EBSCommonMethods.refreshData();
                return "1";
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Uses the same ID parsing and return codes as startScan, with a single update task for
        /// the listed clients. The finally frees the client list and task parameters on both
        /// outcomes.
        /// </summary>
        [WebMethod]
        public static int startUpdate(string clientIDs)
        {
            if (EBSCommonMethods.eraConnect())
            {
                IntPtr clidList = client.clientList.New();

                clientIDs = clientIDs.TrimEnd(',');
                string[] values = clientIDs.Split(',');
                foreach (var mem in values)
                {
                    uint clientID;
                    if (!UInt32.TryParse(mem, out clientID)) { client.clientList.Delete(clidList); connection.Disconnect(); return 0; }
                    client.clientList.AddClient(clidList, clientID);
                }
                IntPtr tp = task.taskParams.New();
                task.taskParams.SetName(tp, "Update Endpoints");
                task.taskParams.SetDescription(tp, "Update task created by Kaseya");
                try
                {
                    task.Update(true, null, true, true, true, 0, clidList, tp);
                }
                catch
                {
                    return 0;
                }
                finally
                {
                    client.clientList.Delete(clidList);
                    task.taskParams.Delete(tp);
                    connection.Disconnect();
                }
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 before connecting if profileID is not an integer or the profile is outside the
        /// admin's scope. After the task is submitted, it records the profile against each client.
        /// </summary>
        [WebMethod]
        public static int ApplyConfig(string clientIDs, string profileID)
        {
            int profileNumber;
            if (!int.TryParse(profileID, out profileNumber) || !EBSCommonMethods.isInAdminScope("ConfigurationProfilesPermissions", "ProfileID", profileNumber))
            {
                return 0;
            }
            if (EBSCommonMethods.eraConnect())
            {
                // The profile row gives two values: the path passed to the config task and the
                // name written into each endpoint's metadata.
                DataTable config = ADOGateway.InvokeSimpleQuery("SELECT * FROM solveren.ConfigurationProfiles WHERE ID = " + profileNumber);
                string profilePath = config.Rows[0]["ProfilePath"].ToString();
                string profileName = config.Rows[0]["ProfileName"].ToString();

                IntPtr clidList = client.clientList.New();
                clientIDs = clientIDs.TrimEnd(',');
                string[] values = clientIDs.Split(','); 
                foreach (var mem in values)
                {
                    uint clientID;
                    if (!UInt32.TryParse(mem, out clientID)) { client.clientList.Delete(clidList); connection.Disconnect(); return 0; }
                    client.clientList.AddClient(clidList, clientID);
                }
                IntPtr tp = task.taskParams.New();
                task.taskParams.SetName(tp, "Configure Endpoints");
                task.taskParams.SetDescription(tp, "Configure task created by Kaseya");
                try
                {
                    task.Config(profilePath, clidList, tp);
                }
                catch
                {
                    return 0;
                }
                finally
                {
                    client.clientList.Delete(clidList);
                    task.taskParams.Delete(tp);
                    connection.Disconnect();
                }
                // Runs only after task.Config returns without throwing. Each ID has already parsed
                // as an unsigned integer, and the profile name has its quotes doubled for the SQL
                // literal.
                foreach (var mem in values)
                {
                    ADOGateway.Execute("UPDATE solveren.EndpointMetaData SET configPolicy = '" + profileName.Replace("'", "''") + "', configPolicyID = " + profileNumber + " WHERE eClientID = '" + mem.Replace("'", "''") + "'");
                }
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The "set" action stores the values with a comma after each, e.g. ["name","ip"] becomes
        /// "name,ip,", and returns "". The "get" action returns the stored string, or "" when no
        /// row exists. Any other action, or "set" with null values, returns "".
        /// </summary>
        [WebMethod]
        public static string ColumnDisplay(string action, string[] values = null)
        {
            string result = "";
            // A static page method has no page instance, so it reads the app session directly.
            AppSession admin = ADOGateway.getAppSession();
            if (action == "set" && values != null)
            {
                foreach (var mem in values)
                {
                    result += mem + ",";
                }
                ADOGateway.Execute("UPDATE solveren.AdminPrefs SET me_columns = '" + result.Replace("'", "''") + "' WHERE AdminID = '" + admin.AdminId.ToString() + "'");
            }
            else if (action == "get")
            {
                DataTable columns = ADOGateway.InvokeSimpleQuery("SELECT me_columns FROM solveren.AdminPrefs WHERE AdminID = '" + admin.AdminId.ToString() + "'");
                if (columns.Rows.Count > 0)
                {
                    return columns.Rows[0]["me_columns"].ToString();
                }
            }
            return "";
        }


        /// <summary>
        /// An empty ID returns an error message. Otherwise a template instance loads that client's
        /// data and renders it as text for the caller.
        /// </summary>
        [WebMethod]
        public static string clientSelected(string clientID)
        {
            if (clientID.Length < 1)
            {
                return "Error loading client data.";
            }
            ME_Endpoints_Template clientInfo = new ME_Endpoints_Template();
            clientInfo.loadClientData(clientID);
            
            return clientInfo.TransformText();
        }

        /// <summary>
        /// Builds an HTML summary of license counts. Each license row contributes its
        /// license_clients number to buckets chosen by comparing its expiry date with today.
        /// Returns a message instead when the server connection fails.
        /// </summary>
        protected string getLicenseInfo()
        {
            if (EBSCommonMethods.eraConnect())
            {
                DataTable data = com.calsabex.era.api.wrapper.license.GetLicenseInfo();
                // Applied licenses are counted as rows in ClientData, and "Full Available" is
                // total minus applied, which goes negative when more are applied than valid.
                int licenses_used = ADOGateway.ExecuteScalarInt("SELECT COUNT(*) FROM solveren.ClientData");
                connection.Disconnect();

                // Formats today and parses it back through TryGetDate, giving today at midnight. A
                // license expiring today at midnight passes the >= test and counts as valid.
                DateTime now = DateTime.Now;
                string todaysDate = now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                int totalLicenses = (from d in (from r1 in data.AsEnumerable() select new { r1, d = TryGetDate(r1.Field<string>("license_expires")) }).Where(c => c.d >= TryGetDate(todaysDate)) select int.Parse(d.r1.Field<string>("license_clients"))).Sum();
                int expiredLicenses = (from d in (from r1 in data.AsEnumerable() select new { r1, d = TryGetDate(r1.Field<string>("license_expires")) }).Where(c => c.d < TryGetDate(todaysDate)) select int.Parse(d.r1.Field<string>("license_clients"))).Sum();
                // The 30, 60 and 90 day buckets only test "before today plus N days", so they are
                // cumulative and include already expired rows. A row that expired yesterday with 5
                // clients adds 5 to the expired count and to all three buckets. An unparseable
                // expiry becomes year 1 and lands in the expired count and in each of these
                // buckets.
                int expiring30Licenses = (from d in (from r1 in data.AsEnumerable() select new { r1, d = TryGetDate(r1.Field<string>("license_expires")) }).Where(c => c.d < TryGetDate(todaysDate).AddDays(30)) select int.Parse(d.r1.Field<string>("license_clients"))).Sum();
                int expiring60Licenses = (from d in (from r1 in data.AsEnumerable() select new { r1, d = TryGetDate(r1.Field<string>("license_expires")) }).Where(c => c.d < TryGetDate(todaysDate).AddDays(60)) select int.Parse(d.r1.Field<string>("license_clients"))).Sum();
                int expiring90Licenses = (from d in (from r1 in data.AsEnumerable() select new { r1, d = TryGetDate(r1.Field<string>("license_expires")) }).Where(c => c.d < TryGetDate(todaysDate).AddDays(90)) select int.Parse(d.r1.Field<string>("license_clients"))).Sum();

                string result = "";
                result += "<label class='license'>Full Available (Purchased not applied):</label>" + (totalLicenses - licenses_used) + "<br />";
                result += "<label class='license'>Applied:</label>" + licenses_used + "<br />";
                result += "<label class='license'>Total (Purchased licenses minus expired):</label>" + totalLicenses + "<br /><br />";
                result += "<label class='license'>Expired Licenses:</label>" + expiredLicenses + "<br />";
                result += "<label class='license'>Expiring in the next 30 days:</label>" + expiring30Licenses + "<br />";
                result += "<label class='license'>Expiring in the next 60 days:</label>" + expiring60Licenses + "<br />";
                result += "<label class='license'>Expiring in the next 90 days:</label>" + expiring90Licenses + "<br />";
                return result;
            }
            return "Unable to connect to SOLVEREN RA";
        }

        //Returns the parsed date, or the default date when the string is not a valid date
        private DateTime TryGetDate(string value)
        {
            DateTime d;
            // new DateTime() is DateTime.MinValue, so an invalid date compares earlier than any
            // real date.
            return DateTime.TryParse(value, out d) ? d : new DateTime();
        }

        /// <summary>
        /// Picks a status image from the row's "online" value. Value 0 gets one image; values 1 and
        /// 2 each get a login variant when currentLogin is non-empty and the plain image otherwise;
        /// 198 gets its own image. Each image is wrapped in a span whose click launches the client
        /// app for the agentGuid and whose hover calls enterIcon with that guid.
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
                    // currentLogin on a row without client data reads as DBNull, whose ToString is
                    // empty, so that row takes the non-login image.
                    if (agentData["currentLogin"].ToString().Length > 0)
                    {
                        icon += "<span onmouseout='exitIcon();' onclick='hideAgentDash(); parent.Kaseya.web.widgets.form.field.KStatus.launchClientApp(event, " + agentData["agentGuid"].ToString() + ");' style='white-space:nowrap'>";
                        icon += "<img onmouseover='enterIcon(\"" + agentData["agentGuid"].ToString() + "\", this)' onmouseout='exitIcon()' onclick='hideAgentDash();' src='/vsaPres/App_Themes/0/images/SIZE16/General/go_login.gif' />";
                        icon += "</span>";
                        break;
                    }
                    else
                    {
                        icon += "<span onmouseout='exitIcon();' onclick='hideAgentDash(); parent.Kaseya.web.widgets.form.field.KStatus.launchClientApp(event, " + agentData["agentGuid"].ToString() + ");' style='white-space:nowrap'>";
                        icon += "<img onmouseover='enterIcon(\"" + agentData["agentGuid"].ToString() + "\", this)' onmouseout='exitIcon()' onclick='hideAgentDash();' src='/vsaPres/App_Themes/0/images/SIZE16/General/go.gif'>";
                        icon += "</span>";
                        break;
                    }
                case "2":
                    if (agentData["currentLogin"].ToString().Length > 0)
                    {
                        icon += "<span onmouseout='exitIcon();' onclick='hideAgentDash(); parent.Kaseya.web.widgets.form.field.KStatus.launchClientApp(event, " + agentData["agentGuid"].ToString() + ");' style='white-space:nowrap'>";
                        icon += "<img onmouseover='enterIcon(\"" + agentData["agentGuid"].ToString() + "\", this)' onmouseout='exitIcon()' onclick='hideAgentDash();' src='/vsaPres/App_Themes/0/images/SIZE16/General/go_login_idle.gif' />";
                        icon += "</span>";
                        break;
                    }
                    else
                    {
                        icon += "<span onmouseout='exitIcon();' onclick='hideAgentDash(); parent.Kaseya.web.widgets.form.field.KStatus.launchClientApp(event, " + agentData["agentGuid"].ToString() + ");' style='white-space:nowrap'>";
                        icon += "<img onmouseover='enterIcon(\"" + agentData["agentGuid"].ToString() + "\", this)' onmouseout='exitIcon()' onclick='hideAgentDash();' src='/vsaPres/App_Themes/0/images/SIZE16/General/go.gif' />";
                        icon += "</span>";
                        break;
                    }
                case "198":
                    icon += "<span onmouseout='exitIcon();' onclick='hideAgentDash(); parent.Kaseya.web.widgets.form.field.KStatus.launchClientApp(event, " + agentData["agentGuid"].ToString() + ");' style='white-space:nowrap'>";
                    icon += "<img onmouseover='enterIcon(\"" + agentData["agentGuid"].ToString() + "\", this)' onmouseout='exitIcon()' onclick='hideAgentDash();' src='/vsaPres/App_Themes/0/images/SIZE16/General/SymbolStop2.png' />";
                    icon += "</span>";
                    break;
                // Covers every other value, including the empty string produced by a null online
                // column from the RIGHT JOIN.
                default:
                    icon += "<span onmouseout='exitIcon();' onclick='hideAgentDash(); parent.Kaseya.web.widgets.form.field.KStatus.launchClientApp(event, " + agentData["agentGuid"].ToString() + ");' style='white-space:nowrap'>";
                    icon += "<img onmouseover='enterIcon(\"" + agentData["agentGuid"].ToString() + "\", this)' onmouseout='exitIcon()' onclick='hideAgentDash();' src='/vsaPres/App_Themes/0/images/SIZE16/General/stop_checkin.gif' />";
                    icon += "</span>";
                    break;
            }
            return icon;
        }

        /// <summary>
        /// Sorts the cached table by the clicked column in the toggled direction and saves the
        /// column. The redirect turns the click into a fresh GET, so Page_Load binds the sorted
        /// cache. With no cache it does nothing.
        /// </summary>
        protected void gv_manageendpoints_Sorting(object sender, GridViewSortEventArgs e)
        {
            if (Session["endpointData"] != null)
            {
                DataTable dataTable = (DataTable)Session["endpointData"];
                dataTable = EBSCommonMethods.sortDataTable(dataTable, e.SortExpression, getSortDirectionString());
                Session.Add("sortColumn", e.SortExpression);
                Session["endpointData"] = dataTable;
                Response.Redirect(Request.RawUrl);
            }
        }

        /// <summary>
        /// Flips the stored direction and returns the new one, with null becoming "ASC". The toggle
        /// ignores which column was clicked: entering the page stores ASC, so the first click on
        /// any column sorts DESC, and a click on a different column then gives ASC.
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
                else if (Session["sortDirection"].ToString() == "DESC")
                {
                    Session["sortDirection"] = "ASC";
                    return Session["sortDirection"].ToString();
                }
            }

            // Reached when a null direction was just set to "ASC", or when the stored value is
            // neither "ASC" nor "DESC", in which case it is returned unchanged.
            return Session["sortDirection"].ToString();
        }

    }
}
