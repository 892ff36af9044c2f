#pragma warning disable 1591

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using CommonsADOGateway = Kaseya.Commons.DataAccess.ADO.ADOGateway;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
    public class ME_Dashboard_Template : SE_Alerts_TemplateBase {
        
public virtual string TransformText()
    {
        this.Write("<ul id=\"dashTabs\">\r\n");
 foreach (KeyValuePair<string, string> tab in Tabs) { 
        this.Write("\t<li><a href=\"#\" class=\"dashTab");
        Write(ToStringHelper.ToStringWithCulture(tab.Key == currentTabID ? " selected" : ""));
        this.Write("\" data-tab-id=\"");
        Write(ToStringHelper.ToStringWithCulture(tab.Key));
        this.Write("\">");
        Write(ToStringHelper.ToStringWithCulture(tab.Value));
        this.Write("</a></li>\r\n");
 }
        this.Write("</ul>\r\n<div id=\"dashParts\" data-tab-id=\"");
        Write(ToStringHelper.ToStringWithCulture(currentTabID));
        this.Write("\">\r\n");
 foreach (KeyValuePair<string, string> part in Parts) { 
        this.Write("\t<div class=\"dashPart\" data-part-id=\"");
        Write(ToStringHelper.ToStringWithCulture(part.Key));
        this.Write("\"><iframe src=\"");
        Write(ToStringHelper.ToStringWithCulture(part.Value));
        this.Write("\"></iframe></div>\r\n");
 }
        this.Write("</div>");
        return this.GenerationEnvironment.ToString();
    }

	// Tab "0" is the admin's first tab; names and URLs are HTML-encoded when they are stored.
	public void getDashValues(string tabId)
	{
		Kaseya.Model.Session.AppSession oSess = Kaseya.DataAccess.ADO.ADOGateway.getAppSession();
		System.Data.Common.DbParameter admin = CommonsADOGateway.CreateParameter("@AdminID", DbType.Int32, ParameterDirection.Input, oSess.AdminId);

		DataTable dtTabs = CommonsADOGateway.FillDataTable("SELECT tabID, tabName FROM solveren.DashboardTabs WHERE AdminID = @AdminID ORDER BY tabID", admin);
		foreach (DataRow dRow in dtTabs.Rows)
		{
			Tabs.Add(dRow["tabID"].ToString(), dRow["tabName"].ToString());
		}

		int tabNumber;
		int.TryParse(tabId, out tabNumber);
		if (tabNumber == 0 && dtTabs.Rows.Count > 0)
		{
			tabNumber = Convert.ToInt32(dtTabs.Rows[0]["tabID"]);
		}
		this.currentTabID = tabNumber.ToString();

		DataTable dtParts = CommonsADOGateway.FillDataTable("SELECT partID, URL FROM solveren.DashboardParts WHERE tabID = @tabID AND tabID IN (SELECT tabID FROM solveren.DashboardTabs WHERE AdminID = @AdminID) ORDER BY partID",
			CommonsADOGateway.CreateParameter("@tabID", DbType.Int32, ParameterDirection.Input, tabNumber),
			CommonsADOGateway.CreateParameter("@AdminID", DbType.Int32, ParameterDirection.Input, oSess.AdminId));
		foreach (DataRow dRow in dtParts.Rows)
		{
			Parts.Add(dRow["partID"].ToString(), dRow["URL"].ToString());
		}
	}

	private string currentTabID = "0";
	Dictionary<string, string> Tabs = new Dictionary<string, string>();
	Dictionary<string, string> Parts = new Dictionary<string, string>();
    }
}
