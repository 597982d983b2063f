public partial class Common_UserControls_flotr_pie
{
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divContainer;
}
