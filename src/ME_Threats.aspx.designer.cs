namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN
{
    public partial class ME_Threats
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.GridView gv_threats;
    }
}
