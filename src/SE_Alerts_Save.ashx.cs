/*
 * Handles the alert-profile save post by parsing the raw URL-encoded body into a dictionary, then
 * checking that currentAlertID is a non-zero integer in the admin's scope. It then updates the
 * profile's actions and triggers rows and replaces its machine-group rows with every grp_ field
 * posted. It answers "1" on success or an error text, both as text/plain.
 */
using Kaseya.DataAccess.ADO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN
{
    public class SE_Alerts_Save : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string strReqData = new StreamReader(context.Request.InputStream).ReadToEnd();
            Dictionary<string, string> requestData = buildFromPost(strReqData);

            // The key is read with the indexer, not tryGetValue, so a body without currentAlertID
            // throws KeyNotFoundException before reaching the error response.
            string alertID = requestData["currentAlertID"];
            int intAlertID;

            if (!String.IsNullOrEmpty(alertID) && alertID != "0" && Int32.TryParse(alertID, out intAlertID) && EBSCommonMethods.isInAdminScope("AlertProfilesPermissions", "AlertID", intAlertID))
            {
                // Checkbox flags become "1" when the field is present with any non-empty value,
                // and "0" otherwise. Browsers omit unchecked checkboxes from a form post.
                string tgr_threatDetected = (!String.IsNullOrEmpty(tryGetValue(requestData, "tgr_threatDetected"))) ? "1" : "0";
                string tgr_threatDetectedNotCleaned = (!String.IsNullOrEmpty(tryGetValue(requestData, "tgr_threatDetectedNotCleaned"))) ? "1" : "0";
                string tgr_outOfDate = (!String.IsNullOrEmpty(tryGetValue(requestData, "tgr_outOfDate"))) ? "1" : "0";
                // Day counts fall back to "7" when missing or non-numeric, so only an integer's
                // text is placed into the UPDATE.
                string tgr_outOfDateDays = toSqlNumber(tryGetValue(requestData, "tgr_outOfDateDays"), "7");
                string tgr_licenseExpired = (!String.IsNullOrEmpty(tryGetValue(requestData, "tgr_licenseExpired"))) ? "1" : "0";
                string tgr_missedCheckin = (!String.IsNullOrEmpty(tryGetValue(requestData, "tgr_missedCheckin"))) ? "1" : "0";
                string tgr_missedCheckinDays = toSqlNumber(tryGetValue(requestData, "tgr_missedCheckinDays"), "7");
                string tgr_rebootRequested = (!String.IsNullOrEmpty(tryGetValue(requestData, "tgr_rebootRequested"))) ? "1" : "0";

                string act_createAlarm = (!String.IsNullOrEmpty(tryGetValue(requestData, "act_createAlarm"))) ? "1" : "0";
                string act_createTicket = (!String.IsNullOrEmpty(tryGetValue(requestData, "act_createTicket"))) ? "1" : "0";
                string act_emailRecipients = (!String.IsNullOrEmpty(tryGetValue(requestData, "act_emailRecipients"))) ? "1" : "0";
                string act_emailRecipientsAddress = (!String.IsNullOrEmpty(tryGetValue(requestData, "act_emailRecipientsAddress"))) ? tryGetValue(requestData, "act_emailRecipientsAddress") : "";
                string act_runScript = (!String.IsNullOrEmpty(tryGetValue(requestData, "act_runScript"))) ? "1" : "0";
                string act_runScriptID = toSqlNumber(tryGetValue(requestData, "act_runScriptID"), "0");

                ADOGateway.Execute("UPDATE solveren.AlertProfilesActions SET createAlarm = " + act_createAlarm + ", createTicket = " + act_createTicket + ", EmailRecipients = " + act_emailRecipients + ", EmailRecipientsAddress = '" + act_emailRecipientsAddress.Replace("'", "''") + "', RunScript = " + act_runScript + ", RunScriptID = " + act_runScriptID + " WHERE AlertID = " + alertID);
                ADOGateway.Execute("UPDATE solveren.AlertProfilesTriggers SET ThreatDetected = " + tgr_threatDetected + ", ThreatDetectedNotCleaned = " + tgr_threatDetectedNotCleaned + ", DefinitionsOutOfDate = " + tgr_outOfDate + ", DefinitionsOutOfDateDays = " + tgr_outOfDateDays + ", LicenseExpired = " + tgr_licenseExpired + ", ClientMissedCheckin = " + tgr_missedCheckin + ", ClientMissedCheckinDays = " + tgr_missedCheckinDays + ", RebootRequested = " + tgr_rebootRequested + " WHERE AlertID = " + alertID);

                // Existing group rows are deleted first, then one row is inserted per posted grp_
                // key. For example, grp_1=Sales&grp_2=HQ leaves exactly two rows, and posting no
                // grp_ keys leaves none.
                ADOGateway.Execute("DELETE FROM solveren.AlertProfilesMachineGroup WHERE AlertID = " + alertID);

                foreach (var key in requestData.Keys)
                {
                    if (key.StartsWith("grp_"))
                    {
                        ADOGateway.Execute("INSERT INTO solveren.AlertProfilesMachineGroup (AlertID,GroupName) VALUES (" + alertID + ",'" + (requestData[key] ?? "").Replace("'", "''") + "')");
                    }
                }


                context.Response.ContentType = "text/plain";
                context.Response.Write("1");
            }
            else
            {
                context.Response.ContentType = "text/plain";
                context.Response.Write("Error while saving: Invalid Alert ID");
            }


        }

        /// <summary>
        /// Splits the body on '&amp;' and then '=' and URL-decodes only the value, so
        /// "a=1&amp;b=x%20y" gives a→"1" and b→"x y", and '+' decodes to a space. Pieces with no
        /// '=' are dropped, "k=" gives an empty value, and "k=a=b" keeps only "a". A repeated key
        /// keeps its last value.
        /// </summary>
        public static Dictionary<string, string> buildFromPost(string strPostData)
        {
            Dictionary<string, string> toReturn = new Dictionary<string, string>();
            string[] tempArray = strPostData.Split('&');
            foreach (string tempValue in tempArray)
            {
                string[] keyValuePair = tempValue.Split('=');
                if (keyValuePair.Length >= 2)
                {
                    toReturn[keyValuePair[0]] = HttpUtility.UrlDecode(keyValuePair[1]);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Returns "" for a missing key, so an absent field reads the same as an empty one.
        /// </summary>
        private string tryGetValue(Dictionary<string, string> postData, string queryString)
        {
            try
            {
                return postData[queryString];
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Parses and re-prints the number, so "007" becomes "7" and "-3" stays "-3". Empty,
        /// non-numeric or out-of-range text yields defaultValue.
        /// </summary>
        private string toSqlNumber(string value, string defaultValue)
        {
            int number;
            return Int32.TryParse(value, out number) ? number.ToString() : defaultValue;
        }

        /// <summary>
        /// Returns false, so ASP.NET does not reuse this handler instance for another request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
