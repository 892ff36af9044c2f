namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN
{
    public partial class ME_Endpoints
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;

        protected global::System.Web.UI.WebControls.DropDownList ddl_config;

        protected global::System.Web.UI.WebControls.GridView gv_manageendpoints;
    }
}
