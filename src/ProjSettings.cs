using System.Web.UI;

public class ProjSettings
{
    #region "Function"
    /// <summary>Application-absolute URL of an application-relative path.</summary>
    public static string ResolveURL(string url, Page page)
    {
        // The "~/" prefix anchors url at the application root, not the page's folder.
        return page.ResolveUrl("~/" + url);
    }
    #endregion
}
