#pragma warning disable 1591

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN {
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 2 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
    public class SE_Alerts_Template : SE_Alerts_TemplateBase {
#line hidden
        
#line 2 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"

public virtual string TransformText()
    {
        

#line default
#line hidden
        this.Write("\r\n<script>\r\n\t$(function () {\r\n\t\t$(\"#sidebarTabs\").tabs();\r\n\t});\r\n\r\n\t$(\"#sidebarTabs\" )" +
                ".tabs(\'widget\').removeClass(\'ui-corner-all\');\r\n\t\r\n\t\r\n</script>\r\n\r\n<div id=\"alertProfile" +
                "Name\">\r\n\t<span>");

#line default
#line hidden
        
#line 15 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
      this.Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(alertName)));
        
#line default
#line hidden
        this.Write("</span>\r\n</div>\r\n\r\n<div id=\"alertProfileDescription\">\r\n\t<textarea class=\"alertSettings" +
                "\" id=\"alertDescription\" readonly>");
        
#line 19 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                            this.Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(alertDescription)));
        
#line default
#line hidden
        this.Write("</textarea>\r\n\t<br />\r\n\t<input id=\"currentAlertID\" name=\"currentAlertID\" class=\"aler" +
                "tSettings\" type=\"hidden\" value=\"");
        
#line 21 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                                Write(ToStringHelper.ToStringWithCulture(currentAlertID));
        
#line default
#line hidden
        this.Write("\" />\r\n</div>\r\n\r\n<div id=\"sidebarTabs\">\r\n\t<ul>\r\n\t\t<li><a href=\"#triggerTab\">Alert Tr" +
                "iggers</a></li>\r\n\t\t<li><a href=\"#actionTab\">Alert Actions</a></li>\r\n\t\t<li><a href=\"#gro" +
                "upTab\">Machine Groups</a></li>\r\n\t</ul>\r\n\r\n\t<div id=\"triggerTab\">\r\n\t\t<input type=\"chec" +
                "kbox\" class=\"alertSettings\" id=\"tgr_threatDetected\" name=\"tgr_threatDetected\" value=\"1\" ");
        
#line 31 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                    Write(ToStringHelper.ToStringWithCulture(threatDetected == "True" ? "checked" : ""));
        
#line default
#line hidden
        this.Write(">Threat Detected\r\n\t\t<br />\r\n\t\t<input type=\"checkbox\" class=\"alertSettings\" id=" +
                "\"tgr_threatDetectedNotCleaned\" name=\"tgr_threatDetectedNotCleaned\" value=\"1\" ");
        
#line 33 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                Write(ToStringHelper.ToStringWithCulture(threatDetectedNotCleaned == "True" ? "checked" : ""));
        
#line default
#line hidden
        this.Write(">Threat Detected (Unable to clean)\r\n\t\t<br />\r\n\t\t<input type=\"checkbox\" class=\"ale" +
                "rtSettings\" id=\"tgr_outOfDate\" name=\"tgr_outOfDate\" value=\"1\" ");
        
#line 35 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                      Write(ToStringHelper.ToStringWithCulture(outOfDate == "True" ? "checked" : ""));
        
#line default
#line hidden
        this.Write(">Definitions out of date\r\n\t\t<br />\r\n\t\tDays: <input type=\"text\" id=\"tgr_outOfDateD" +
                "ays\" name=\"tgr_outOfDateDays\" class=\"alertSettings\" value=\"");
        
#line 37 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                                                                                           Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(outOfDateDays)));
        
#line default
#line hidden
        this.Write("\" />\r\n\t\t<br />\r\n\t\t<input type=\"checkbox\" class=\"alertSettings\" id=\"tgr_licenseExpir" +
                "ed\" name=\"tgr_licenseExpired\" value=\"1\" ");
        
#line 39 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                        Write(ToStringHelper.ToStringWithCulture(licenseExpired == "True" ? "checked" : ""));
        
#line default
#line hidden
        this.Write(">License is Expired\r\n\t\t<br />\r\n\t\t<input type=\"checkbox\" class=\"alertSettings\" id" +
                "=\"tgr_missedCheckin\" name=\"tgr_missedCheckin\" value=\"1\" ");
        
#line 41 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                     Write(ToStringHelper.ToStringWithCulture(clientMissedCheckin == "True" ? "checked" : ""));
        
#line default
#line hidden
        this.Write(">Client has not checked in to SOLVEREN RA in X days\r\n\t\t<br />\r\n\t\tDays: <input type=\"te" +
                "xt\" id=\"tgr_missedCheckinDays\" name=\"tgr_missedCheckinDays\" class=\"alertSettings\" valu" +
                "e=\"");
        
#line 43 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                                                                                                      Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(clientMissedCheckinDays)));
        
#line default
#line hidden
        this.Write("\" />\r\n\t\t<br />\r\n\t\t<!--<input type=\"checkbox\" class=\"alertSettings\" id=\"tgr_rebootRe" +
                "quested\" name=\"tgr_rebootRequested\" value=\"1\" ");
        
#line 45 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                    Write(ToStringHelper.ToStringWithCulture(rebootRequested == "True" ? "checked" : ""));
        
#line default
#line hidden
        this.Write(">Client Requested Reboot-->\r\n\t</div>\r\n\r\n\t<div id=\"actionTab\">\r\n\t\t<input type=\"chec" +
                "kbox\" class=\"alertSettings\" id=\"act_createAlarm\" name=\"act_createAlarm\" value=\"1\" ");
        
#line 49 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                    Write(ToStringHelper.ToStringWithCulture(createAlarm == "True" ? "checked" : ""));
        
#line default
#line hidden
        this.Write(">Create Alarm\r\n\t\t<br />\r\n\t\t<!--<input type=\"checkbox\" class=\"alertSettings\" id=" +
                "\"act_createTicket\" name=\"act_createTicket\" value=\"1\" ");
        
#line 51 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                    Write(ToStringHelper.ToStringWithCulture(createTicket == "True" ? "checked" : ""));
        
#line default
#line hidden
        this.Write(">Create Ticket\r\n\t\t<br />-->\r\n\t\t<input type=\"checkbox\" class=\"alertSettings\" id" +
                "=\"act_emailRecipients\" name=\"act_emailRecipients\" value=\"1\" ");
        
#line 53 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                         Write(ToStringHelper.ToStringWithCulture(emailRecipients == "True" ? "checked" : ""));
        
#line default
#line hidden
        this.Write(">Email Recipients\r\n\t\t<br />\r\n\t\tRecipients (Comma seperated): <input type=\"tex" +
                "t\" name=\"act_emailRecipientsAddress\" class=\"alertSettings\" id=\"act_emailRecipientsAddr" +
                "ess\" value=\"");
        
#line 55 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                                                                                                               Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(emailRecipientsAddress)));
        
#line default
#line hidden
        this.Write("\" />\r\n\t\t<br />\r\n\t\t<input type=\"checkbox\" class=\"alertSettings\" id=\"act_runScript" +
                "\" name=\"act_runScript\" value=\"1\" ");
        
#line 57 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                Write(ToStringHelper.ToStringWithCulture(runScript == "True" ? "checked" : ""));
        
#line default
#line hidden
        this.Write(">Run Script\r\n\t\t<br />\r\n\t\t<select class=\"alertSettings\" id=\"act_runScriptID\" " +
                "name=\"act_runScriptID\">\r\n\t\t\t <option value=\"0\"></option>\r\n\t\t\t ");
        
#line 60 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
 foreach (KeyValuePair<string, string> item in Scripts) { 
        
#line default
#line hidden
        this.Write("\t\t\t\t<option value=\"");
        
#line 61 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                        Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(item.Key.ToString() )));
        
#line default
#line hidden
        this.Write("\" ");
        
#line 61 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                                                               Write(ToStringHelper.ToStringWithCulture( item.Key.ToString() == runScriptID ? "selected=selected" : ""));
        
#line default
#line hidden
        this.Write(">");
        
#line 61 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                                                                                                                                       Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(item.Value.ToString())));
        
#line default
#line hidden
        this.Write("</option>\r\n\t\t\t");
        
#line 62 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
 }
        
#line default
#line hidden
        this.Write("\t\t</select>\r\n\t</div>\r\n\t\r\n\t<div id=\"groupTab\">\r\n\t <input type=\"checkbox\" class=" +
                "\"alertSettings\" id=\"checkAllGroups\" />Select All\r\n\t <br />\r\n\t ");
        
#line 67 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
 foreach (KeyValuePair<string, string> item in Groups) { 
        
#line default
#line hidden
        this.Write("\t\t\t<input type=\"checkbox\" class=\"alertSettings\" id=\"grp_");
        
#line 68 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                                                                   Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(item.Key.ToString())));
        
#line default
#line hidden
        this.Write("\" value=\"");
        
#line 68 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                                                                                                       Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(item.Key.ToString())));
        
#line default
#line hidden
        this.Write("\" name=\"grp_");
        
#line 68 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                                                                                                                                                         Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(item.Key.ToString())));
        
#line default
#line hidden
        this.Write("\" ");
        
#line 68 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                                                                                                                                                                                     Write(ToStringHelper.ToStringWithCulture(item.Value == "1" ? "checked=checked" : ""));
        
#line default
#line hidden
        this.Write(" />");
        
#line 68 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
                                                                                                                                                                                                         Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(item.Key.ToString())));
        
#line default
#line hidden
        this.Write("\r\n\t\t\t<br />\r\n\t ");
        
#line 69 "D:\Projects\Kaseya Plugins\trunk\plugins\SOLVEREN (EAR) - Dev\Kaseya Module\Webpages\SOLVEREN\SE_Alerts_Template.tt"
 }
        
#line default
#line hidden
        this.Write("\t</div>\r\n</div>");
        return this.GenerationEnvironment.ToString();
    }

	public void loadAlertData(int alertID)
	{
		Kaseya.Model.Session.AppSession oSess = Kaseya.DataAccess.ADO.ADOGateway.getAppSession();
			
		String sSQL = "SELECT * FROM solveren.AlertProfiles a " +
				  "LEFT JOIN solveren.AlertProfilesActions b ON a.ID = b.AlertID " +
				  "LEFT JOIN solveren.AlertProfilesTriggers c ON a.ID = c.AlertID " +
				  "WHERE a.ID = " + alertID.ToString();
				  
		System.Data.DataTable dtAlertData = Kaseya.DataAccess.ADO.ADOGateway.InvokeSimpleQuery(sSQL);
		
		if ((dtAlertData != null) && (dtAlertData.Rows.Count == 1))
		{
			this.currentAlertID = alertID.ToString();
			this.alertName = dtAlertData.Rows[0]["Name"].ToString();
			this.alertDescription = dtAlertData.Rows[0]["Description"].ToString();
			this.createAlarm = dtAlertData.Rows[0]["CreateAlarm"].ToString();
			this.createTicket = dtAlertData.Rows[0]["CreateTicket"].ToString();
			this.emailRecipients = dtAlertData.Rows[0]["EmailRecipients"].ToString();
			this.emailRecipientsAddress = dtAlertData.Rows[0]["EmailRecipientsAddress"].ToString();
			this.runScript = dtAlertData.Rows[0]["RunScript"].ToString();
			this.runScriptID = dtAlertData.Rows[0]["RunScriptID"].ToString();
			this.threatDetected = dtAlertData.Rows[0]["ThreatDetected"].ToString();
			this.threatDetectedNotCleaned = dtAlertData.Rows[0]["ThreatDetectedNotCleaned"].ToString();
			this.outOfDate = dtAlertData.Rows[0]["DefinitionsOutOfDate"].ToString();
			this.outOfDateDays = dtAlertData.Rows[0]["DefinitionsOutOfDateDays"].ToString();
			this.licenseExpired = dtAlertData.Rows[0]["LicenseExpired"].ToString();
			this.clientMissedCheckin = dtAlertData.Rows[0]["ClientMissedCheckin"].ToString();
			this.clientMissedCheckinDays = dtAlertData.Rows[0]["ClientMissedCheckinDays"].ToString();
			this.rebootRequested = dtAlertData.Rows[0]["RebootRequested"].ToString();
					
			sSQL = "SELECT * FROM dbo.fn_ScopedOrgMachGroups (" + oSess.AppSessionId + ")";
			System.Data.DataTable dtAllGroups = Kaseya.Commons.DataAccess.ADO.ADOGateway.FillDataTable(sSQL);
		
			if ((dtAllGroups != null) && (dtAllGroups.Rows.Count >= 0))
			{
				foreach(System.Data.DataRow dRow in dtAllGroups.Rows)
				{
					Groups.Add(dRow["ref"].ToString(), "0");
				}
			}
			else
			{
				throw new Exception("Unable to load alert data for specified alert [Machine Groups] " + sSQL);
			}
		
			sSQL = "SELECT * FROM solveren.AlertProfilesMachineGroup WHERE AlertID = " + alertID.ToString();
			System.Data.DataTable dtSelectedGroups = Kaseya.DataAccess.ADO.ADOGateway.InvokeSimpleQuery(sSQL);
		
			if ((dtSelectedGroups != null) && (dtSelectedGroups.Rows.Count >= 0))
			{
				foreach(System.Data.DataRow dRow in dtSelectedGroups.Rows)
				{
					string groupName = dRow["GroupName"].ToString();
					if (Groups.ContainsKey(groupName))
					{
						Groups[groupName] = "1";
					}
					else
					{
						//No Longer Exists
						Kaseya.DataAccess.ADO.ADOGateway.Execute("DELETE FROM solveren.AlertProfilesMachineGroup WHERE AlertID = " + alertID.ToString() + " AND GroupName = '" + groupName.Replace("'", "''") + "'");
					}
				}
			}
			else
			{
				throw new Exception("Unable to load alert data for specified alert [Selected Machine Groups]");
			}
			
            sSQL = "SELECT * FROM Tree.getExpandedTreeContents(3," + oSess.AdminId + ",2," + oSess.PartitionStr + ") WHERE treeNodeTypeFK = 15101 AND canExecute = 1 ORDER BY treeFullPath, ref";

            System.Data.DataTable dtScripts = Kaseya.DataAccess.ADO.ADOGateway.InvokeSimpleQuery(sSQL);

            if ((dtScripts != null) && (dtScripts.Rows.Count >= 0))
            {
                foreach (System.Data.DataRow dRow in dtScripts.Rows)
                {
                    Scripts.Add(dRow["treeNodeObjectFK"].ToString(), dRow["treeFullPath"].ToString() + "\\" + dRow["ref"].ToString());
                }
            }

            if ((this.runScriptID.Length > 1) && (!(Scripts.ContainsKey(this.runScriptID))))
            {
                Scripts.Add(this.runScriptID, this.runScriptID);
            }
		}
		else
		{
			throw new Exception("Unable to load alert data for specified alert [AlertID: " + alertID.ToString() + "]");
		}
		
	}
	
	private string currentAlertID;
	private string createAlarm;
	private string createTicket;
	private string emailRecipients;
	private string emailRecipientsAddress;
	private string runScript;
	private string runScriptID;
	private string threatDetected;
	private string threatDetectedNotCleaned;
	private string outOfDate;
	private string outOfDateDays;
	private string licenseExpired;
	private string clientMissedCheckin;
	private string clientMissedCheckinDays;
	private string rebootRequested;
	private string alertName = "";
	private string alertDescription = "";
	Dictionary<string, string> Groups = new Dictionary<string, string>();
    Dictionary<string, string> Scripts = new Dictionary<string, string>();
    
    #line default
    #line hidden
    }
    
    #line default
    #line hidden
}
