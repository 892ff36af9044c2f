#pragma warning disable 1591

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN {
    using System;
    using System.Data;
    using CommonsADOGateway = Kaseya.Commons.DataAccess.ADO.ADOGateway;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
    public class ME_Endpoints_Template : SE_Alerts_TemplateBase {
        
public virtual string TransformText()
    {
 if (clientData == null) { 
        this.Write("No client found with this ID.");
 } else { 
        this.Write("<table id=\"clientDetails\">\r\n");
 foreach (DataColumn column in clientData.Table.Columns) { 
        this.Write("\t<tr><th>");
        Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(column.ColumnName)));
        this.Write("</th><td>");
        Write(System.Net.WebUtility.HtmlEncode(ToStringHelper.ToStringWithCulture(clientData[column])));
        this.Write("</td></tr>\r\n");
 } 
        this.Write("</table>");
 } 
        return this.GenerationEnvironment.ToString();
    }

	public void loadClientData(string clientID)
	{
		DataTable dtClient = CommonsADOGateway.FillDataTable("SELECT * FROM solveren.vClientData WHERE clientID = @clientID",
			CommonsADOGateway.CreateParameter("@clientID", DbType.String, ParameterDirection.Input, clientID));
		if (dtClient.Rows.Count > 0)
		{
			this.clientData = dtClient.Rows[0];
		}
	}

	private DataRow clientData;
    }
}
