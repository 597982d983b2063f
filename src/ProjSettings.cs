using System.Web.UI;

public class ProjSettings
{
    #region "Function"
    /// <summary>Application-absolute URL of an application-relative path.</summary>
    public static string ResoveURL(string url, Page page)
    {
        return page.ResolveUrl("~/" + url);
    }
    #endregion
}
