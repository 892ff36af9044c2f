/*
 * Lists the alert profiles whose permission rows match the admin's scope, and exposes page methods
 * to create, copy, delete and render a profile. The create and copy methods call stored procedures
 * and return 1 when the procedure returns 0, otherwise 0. The copy, delete and render methods
 * first check the alert ID against the admin's scope with isInAdminScope.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Kaseya.DataAccess.ADO;
using System.Data;
using System.Data.Common;
using Kaseya.Model.Session;
using System.Web.Services;

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN
{
    public partial class SE_Alerts : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            AppSession currSession = ADOGateway.getAppSession();
            DataTable dt_alertList = ADOGateway.InvokeSimpleQuery("SELECT * FROM solveren.AlertProfiles WHERE ID IN (SELECT AlertID FROM solveren.AlertProfilesPermissions WHERE ScopeID = " + currSession.AdminScopeStr + ")");

            // When no profiles match, the grid is not bound, so HeaderRow is never touched on an
            // empty grid.
            if (dt_alertList != null && dt_alertList.Rows.Count >= 1)
            {
                gv_alerts.DataSource = dt_alertList;
                gv_alerts.DataBind();

                gv_alerts.HeaderRow.TableSection = TableRowSection.TableHeader;
            }
        }

        /// <summary>
        /// Returns 0 for a null or empty name without touching the database. Otherwise it creates
        /// the alert under the admin's scope. Decimal.Parse throws if AdminScopeStr is not numeric
        /// text.
        /// </summary>
        [WebMethod]
        public static int CreateAlert(string alertName, string alertDescription)
        {
            if (!String.IsNullOrEmpty(alertName))
            {
                AppSession currSession = ADOGateway.getAppSession();

                DbParameter[] dbParameters =
            {
                Kaseya.Commons.DataAccess.ADO.ADOGateway.CreateParameter("@ScopeID", DbType.Decimal, ParameterDirection.Input, Decimal.Parse(currSession.AdminScopeStr)),
                Kaseya.Commons.DataAccess.ADO.ADOGateway.CreateParameter("@Name", DbType.String, 255, ParameterDirection.Input, alertName),
                Kaseya.Commons.DataAccess.ADO.ADOGateway.CreateParameter("@Description", DbType.String, 700, ParameterDirection.Input, alertDescription)
            };

                int retval = Kaseya.Commons.DataAccess.ADO.ADOGateway.ExecuteScalarIntSProc("solveren.spCreateAlert", dbParameters);

                if (retval == 0)
                {//success
                    return 1;
                }
                else
                {
                    return 0;
                }



            }
            else
            {
                return 0;
            }
        }

        [WebMethod]
        public static int CopyAlert(string alertID, string alertName, string alertDescription)
        {
            Int32 intAlertID;
            // The conditions short-circuit: the scope lookup runs only after the name is present
            // and the ID parses as an Int32.
            if (!String.IsNullOrEmpty(alertName) && Int32.TryParse(alertID, out intAlertID) && EBSCommonMethods.isInAdminScope("AlertProfilesPermissions", "AlertID", intAlertID))
            {
                DbParameter[] dbParameters =
            {
                Kaseya.Commons.DataAccess.ADO.ADOGateway.CreateParameter("@AlertID", DbType.Int32, ParameterDirection.Input, intAlertID),
                Kaseya.Commons.DataAccess.ADO.ADOGateway.CreateParameter("@Name", DbType.String, 255, ParameterDirection.Input, alertName),
                Kaseya.Commons.DataAccess.ADO.ADOGateway.CreateParameter("@Description", DbType.String, 700, ParameterDirection.Input, alertDescription)
            };

                int retval = Kaseya.Commons.DataAccess.ADO.ADOGateway.ExecuteScalarIntSProc("solveren.spCopyAlert", dbParameters);

                if (retval == 0)
                {//success
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Accepts a comma-separated ID list with an optional trailing comma, so "3,7," becomes "3"
        /// and "7". IDs that fail the scope check are skipped silently, and the method returns 1
        /// whatever was deleted.
        /// </summary>
        [WebMethod]
        public static int DeleteAlert(string alertID)
        {
            alertID = alertID.TrimEnd(',');
            string[] idArray = alertID.Split(',');

            foreach (string id in idArray)
            {
                if (!EBSCommonMethods.isInAdminScope("AlertProfilesPermissions", "AlertID", id))
                {
                    continue;
                }
                DbParameter[] dbParameters =
            {
                Kaseya.Commons.DataAccess.ADO.ADOGateway.CreateParameter("@AlertID", DbType.Int32, ParameterDirection.Input, id)
            };

                Kaseya.Commons.DataAccess.ADO.ADOGateway.ExecuteNonQuerySProc("solveren.spDeleteAlert", dbParameters);
            }

            return 1;
        }

        /// <summary>
        /// Renders the alert's detail view with SE_Alerts_Template for a valid, in-scope ID. If
        /// loading or rendering throws, the full exception text is returned in place of the markup.
        /// </summary>
        [WebMethod]
        public static string AlertSelected(string alertID)
        {
            Int32 intAlertID;
            if (Int32.TryParse(alertID, out intAlertID) && EBSCommonMethods.isInAdminScope("AlertProfilesPermissions", "AlertID", intAlertID))
            {
                try
                {

                    SE_Alerts_Template myTemplate = new SE_Alerts_Template();

                    myTemplate.loadAlertData(intAlertID);

                    return myTemplate.TransformText();
                }
                catch (Exception ex)
                {
                    return ex.ToString();
                }
            }
            else
            {
                return "Error loading alert data. Invalid Alert ID";
            }
        }
    }
}
