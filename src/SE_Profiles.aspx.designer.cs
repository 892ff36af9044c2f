namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN
{
    public partial class SE_Profiles
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Panel pa_profileList;

        protected global::System.Web.UI.WebControls.GridView gv_profiles;

        protected global::System.Web.UI.WebControls.Panel pa_profileView;
    }
}
