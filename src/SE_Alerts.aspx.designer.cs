namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN
{
    public partial class SE_Alerts
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Panel pa_alertList;

        protected global::System.Web.UI.WebControls.GridView gv_alerts;

        protected global::System.Web.UI.WebControls.Panel pa_alertView;
    }
}
