/*
 * Renders a pie chart whose size, slice labels and slice values come from the query string.
 * Page_Load copies the decoded query values into fields, disables caching, adds a stylesheet link,
 * registers the chart scripts and sizes the container div. SetPieScript emits a Flotr pie script
 * with one single-point series per value. SetValue returns the same name/value pairs as a
 * comma-joined list of two-element arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using System.Globalization;

public partial class Common_UserControls_flotr_pie : System.Web.UI.Page
{
    #region "Data Member"
    private string m_KeyWidth = "";
    private string m_KeyHeight = "";
    /// <summary>
    /// Comma-separated slice labels, matched to pointervalue by position.
    /// </summary>
    private string m_KeyPointerName = "";
    private string m_KeyPointerGroup = "";
    /// <summary>
    /// Comma-separated slice values. Their count sets the number of slices.
    /// </summary>
    private string m_KeyPointerValue = "";
    #endregion

    #region "Function"
    private void GetRequestValue()
    {
        this.m_KeyWidth = Server.UrlDecode(Request.QueryString["width"]);
        this.m_KeyHeight = Server.UrlDecode(Request.QueryString["height"]);
        this.m_KeyPointerName = Server.UrlDecode(Request.QueryString["pointername"]);
        this.m_KeyPointerGroup = Server.UrlDecode(Request.QueryString["pointergroup"]);
        this.m_KeyPointerValue = Server.UrlDecode(Request.QueryString["pointervalue"]);
    }

    /// <summary>
    /// Returns text that parses unchanged, turns text that does not parse into null, and passes
    /// null or empty input through as it is.
    /// </summary>
    private static string ToScriptNumber(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        double number;
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
        {
            return value;
        }
        return "null";
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Loads the fields that SetPieScript and SetValue later read.
        GetRequestValue();
        HtmlMeta h = new HtmlMeta();
        h.HttpEquiv = "expires";
        h.Content = "0";
        Header.Controls.Add(h);
        Response.Cache.SetNoServerCaching();
        Response.Cache.SetCacheability(HttpCacheability.NoCache);
        Response.Cache.SetNoStore();
        Response.Cache.SetExpires(new DateTime(1900, 1, 1, 0, 0, 0, 0));
        //Add link Jqplot css
        HtmlLink link = new HtmlLink();
        link.Attributes.Add("type", "text/css");
        link.Attributes.Add("rel", "stylesheet");
        link.Attributes.Add("href", "~/Common/Scripts/jqPlot/jqplot.css");

        // Inserting at Count puts the stylesheet after every existing header control.
        this.Page.Header.Controls.AddAt(this.Page.Header.Controls.Count, link);
        //Add script
        this.Page.ClientScript.RegisterClientScriptInclude("jquery", ProjSettings.ResolveURL("Common/Scripts/jquery-1.7.1.min.js", this.Page));
        this.Page.ClientScript.RegisterClientScriptInclude("jquery.jqplot", ProjSettings.ResolveURL("Common/Scripts/jqPlot/jquery.jqplot.min.js", this.Page));
        this.Page.ClientScript.RegisterClientScriptInclude("jqplot.pieRenderer", ProjSettings.ResolveURL("Common/Scripts/jqPlot/jqplot.pieRenderer.min.js", this.Page));
        this.Page.ClientScript.RegisterClientScriptInclude("excanvas", ProjSettings.ResolveURL("Common/Scripts/jqPlot/excanvas.min.js", this.Page));
  
        // Adds a fixed 10px top margin after the query-supplied width and height.
        divContainer.Attributes["style"] = "width:" + this.m_KeyWidth + "px;height:" + this.m_KeyHeight + "px;margin-top:10px";
    }
    #endregion
    #region "Protected"
    /// <summary>
    /// Each value becomes its own series dN holding the single point [0,value], which the pie
    /// option renders as one slice.
    /// </summary>
    protected string SetPieScript()
    {
        StringBuilder builder = new StringBuilder(512);
        builder.AppendLine("<script type='text/javascript'>");
        builder.AppendLine("/* Wait till dom's finished loading*/");
        builder.AppendLine("document.observe('dom:loaded', function() {");
        builder.AppendLine("    /* Fill series s1 ... sn*/");

        builder.AppendLine("    var ");
        // The loop is driven by the value count, so pointername must have at least that many
        // entries.
        for (int i = 0; i < this.m_KeyPointerValue.Split(',').Length; i++)
        {
            builder.AppendLine("    d" + (i + 1).ToString() + "=[");
            builder.AppendLine("          [0," + ToScriptNumber(this.m_KeyPointerValue.Split(',')[i]) + "]");
            builder.AppendLine("     ];");
        }
        builder.AppendLine("    /* Draw the graph*/");
        builder.AppendLine("    var f = Flotr.draw($('" + divContainer.ClientID + "'), [");
        for (int i = 0; i < this.m_KeyPointerValue.Split(',').Length; i++)
        {
            builder.AppendLine("{data:d" + (i + 1).ToString() + ", label: '" + HttpUtility.JavaScriptStringEncode(this.m_KeyPointerName.Split(',')[i]) + "'}");
            // A separator follows every entry except the last, which keeps the array literal well
            // formed.
            if (i != this.m_KeyPointerValue.Split(',').Length - 1)
            {
                builder.AppendLine(",");
            }
        }
        builder.AppendLine("], {");
        builder.AppendLine("        HtmlText: false,");
        builder.AppendLine("        grid: { verticalLines: false,horizontalLines: false,outlineWidth:0 },");
        builder.AppendLine("        yaxis: { showLabels: false },");
        builder.AppendLine("        xaxis: { showLabels: false },");
        builder.AppendLine("        pie: { show: true,explode: 0,sizeRatio:0.7 },");
        builder.AppendLine("        legend: { position: 'nw' ,backgroundColor: '#D2E8FF',labelBoxMargin:10,margin: 1,backgroundOpacity: 0.5}");
        builder.AppendLine("    });");
        builder.AppendLine("});");
        builder.AppendLine("</script>");
        return builder.ToString();
    }
    /// <summary>
    /// For names "A,B" and values "3,5" this returns ['A',3],['B',5] with no outer brackets.
    /// </summary>
    protected string SetValue()
    {

        List<string> values = new List<string>();

        for (int i = 0; i < this.m_KeyPointerValue.Split(',').Length; i++)
        {

            // Names are escaped and values go through ToScriptNumber, so a value that does not
            // parse becomes null in the output.
            values.Add("['" + HttpUtility.JavaScriptStringEncode(this.m_KeyPointerName.Split(',')[i]) + "'," + ToScriptNumber(this.m_KeyPointerValue.Split(',')[i]) + "]");
        }
        return string.Join(",", values.ToArray());
    }
    #endregion
}
