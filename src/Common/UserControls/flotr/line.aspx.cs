/*
 * Renders a Flotr line chart whose size, y-axis ceiling, series names, point values and x-axis
 * labels all come from the query string. Page_Load first copies the decoded query values into
 * fields, turns off caching, registers the chart scripts and sizes the container div.
 * SetLineScript then reads those same fields and emits a script block that builds one series per
 * group and draws them into the div. Numeric values go through ToScriptNumber, and text goes
 * through JavaScriptStringEncode before it is written into the script.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using System.Globalization;

public partial class Common_UserControls_flotr_line : System.Web.UI.Page
{
    #region "Data Member"
    /// <summary>
    /// Pixel sizes, copied as given into the container's inline style.
    /// </summary>
    private string m_KeyWidth = "";
    private string m_KeyHeight = "";
    /// <summary>
    /// Upper bound of the y axis. The lower bound is fixed at 0.
    /// </summary>
    private string m_KeyMaxValue = "";
    /// <summary>
    /// Comma-separated x-axis labels. The position of each label is its tick index.
    /// </summary>
    private string m_KeyPointerName = "";
    /// <summary>
    /// Comma-separated series labels. Their count sets how many series are drawn.
    /// </summary>
    private string m_KeyPointerGroup = "";
    /// <summary>
    /// One segment per series, separated by ';', with comma-separated values inside each segment.
    /// </summary>
    private string m_KeyPointerValue = "";
    #endregion

    #region "Function"
    /// <summary>
    /// Must run before SetLineScript and before the div is sized, because both read only these
    /// fields.
    /// </summary>
    private void GetRequestValue()
    {
        this.m_KeyWidth = Server.UrlDecode(Request.QueryString["width"]);
        this.m_KeyHeight = Server.UrlDecode(Request.QueryString["height"]);
        this.m_KeyMaxValue = Server.UrlDecode(Request.QueryString["maxvalue"]);
        this.m_KeyPointerName = Server.UrlDecode(Request.QueryString["pointername"]);
        this.m_KeyPointerGroup = Server.UrlDecode(Request.QueryString["pointergroup"]);
        this.m_KeyPointerValue = Server.UrlDecode(Request.QueryString["pointervalue"]);
    }

    /// <summary>
    /// Returns the original text unchanged when it parses, so "1e3" stays "1e3" and is not
    /// reformatted. Text that does not parse becomes the script literal null (for example "abc"
    /// gives null). Null or empty input passes through as it is.
    /// </summary>
    private static string ToScriptNumber(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        double number;
        // NumberStyles.Float with the invariant culture accepts a sign, a '.' decimal point, an
        // exponent and surrounding spaces, but not thousands separators.
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
        {
            return value;
        }
        return "null";
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        GetRequestValue();
        HtmlMeta h = new HtmlMeta();
        h.HttpEquiv = "expires";
        h.Content = "0";
        Header.Controls.Add(h);
        // Server, proxy and browser caching are all disabled, so each request builds the chart
        // again from its own query string.
        Response.Cache.SetNoServerCaching();
        Response.Cache.SetCacheability(HttpCacheability.NoCache);
        Response.Cache.SetNoStore();
        Response.Cache.SetExpires(new DateTime(1900, 1, 1, 0, 0, 0, 0));

        // The key stops a second registration of the same include on this page.
        this.Page.ClientScript.RegisterClientScriptInclude("prototype", ProjSettings.ResolveURL("Common/Scripts/flotr/prototype.js", this.Page));
        this.Page.ClientScript.RegisterClientScriptInclude("excanvas", ProjSettings.ResolveURL("Common/Scripts/flotr/excanvas.js", this.Page));
        this.Page.ClientScript.RegisterClientScriptInclude("base64", ProjSettings.ResolveURL("Common/Scripts/flotr/base64.js", this.Page));
        this.Page.ClientScript.RegisterClientScriptInclude("canvas2image", ProjSettings.ResolveURL("Common/Scripts/flotr/canvas2image.js", this.Page));
        this.Page.ClientScript.RegisterClientScriptInclude("canvastext", ProjSettings.ResolveURL("Common/Scripts/flotr/canvastext.js", this.Page));
        this.Page.ClientScript.RegisterClientScriptInclude("flotr", ProjSettings.ResolveURL("Common/Scripts/flotr/flotr.js", this.Page));

        divContainer.Attributes["style"] = "width:" + this.m_KeyWidth + "px;height:" + this.m_KeyHeight + "px";
    }
    #endregion

    #region "Protected"
    /// <summary>
    /// Builds the whole script as a string: a var list s1..sn, then Flotr.draw over those names,
    /// then the options with the x-axis ticks.
    /// </summary>
    protected string SetLineScript()
    {
        StringBuilder builder = new StringBuilder(512);
        builder.AppendLine("<script type='text/javascript'>");
        builder.AppendLine("/* Wait till dom's finished loading*/");
        builder.AppendLine("document.observe('dom:loaded', function() {");
        builder.AppendLine("    /* Fill series s1 ... sn*/");
        builder.AppendLine("    var ");
        // Series i takes label i from pointergroup and segment i from pointervalue, so
        // pointervalue needs at least as many ';' segments as there are group names.
        for (int i = 0; i < this.m_KeyPointerGroup.Split(',').Length; i++)
        {
            if (i != 0)
            {
                builder.AppendLine(",");
            }
            builder.AppendLine("    s" + (i + 1).ToString() + "={label:'" + HttpUtility.JavaScriptStringEncode(this.m_KeyPointerGroup.Split(',')[i]) + "',data:[");
            var seriesValues = this.m_KeyPointerValue.Split(';')[i];
            for (int j = 0; j < seriesValues.Split(',').Length; j++)
            {
                if (j != 0)
                {
                    builder.AppendLine(",");
                }
                // The x value is the point's index. For "5,7" this gives [0,5],[1,7], which lines
                // up with tick i.
                builder.AppendLine("[" + j + "," + ToScriptNumber(seriesValues.Split(',')[j]) + "]");
            }

            builder.AppendLine("]}");
        }
        builder.AppendLine("              ;");
        builder.AppendLine("    /* Draw the graph*/");
        // ClientID is the id of the rendered div, which Prototype's $ looks up.
        builder.AppendLine("    var f = Flotr.draw($('" + divContainer.ClientID + "'), [");
        for (int i = 0; i < this.m_KeyPointerGroup.Split(',').Length; i++)
        {
            if (i != 0)
            {
                builder.AppendLine(",");
            }
            builder.AppendLine("s" + (i + 1).ToString());

        }
        builder.AppendLine("], {");
        builder.AppendLine("        HtmlText: false,");
        builder.AppendLine("        grid: { labelMargin: 20 },");
        builder.AppendLine("        legend: { position: 'nw',backgroundColor: '#D2E8FF',labelBoxMargin:10,margin: 1,backgroundOpacity: 0.5 },");
        builder.AppendLine("        yaxis: {tickDecimals:0, min: 0, max: " + ToScriptNumber(this.m_KeyMaxValue) + " },");
        builder.AppendLine("        xaxis: { labelsAngle: 1,ticks: [");


       
        // labelStep is the name count divided by 10 with integer division. With 25 names the step
        // is 2, so only even ticks get text. With fewer than 10 names the step is 0 and every tick
        // is labelled.
        for (int i = 0, labelStep = this.m_KeyPointerName.Split(',').Length / 10; i < this.m_KeyPointerName.Split(',').Length; i++)
        {
            if (i != 0)
            {
                builder.AppendLine(",");
            }
            if(labelStep !=0)
            {
                
                // Ticks that are skipped still get an entry with an empty label, so the tick
                // indexes stay continuous.
                builder.AppendLine("[" + i + ",'" + (i % labelStep != 0 ? "" : HttpUtility.JavaScriptStringEncode(this.m_KeyPointerName.Split(',')[i])) + "']");
            }else{
                builder.AppendLine("[" + i + ",'" + HttpUtility.JavaScriptStringEncode(this.m_KeyPointerName.Split(',')[i]) + "']");
            }
        }

        builder.AppendLine("] }");
        builder.AppendLine("    });");
        builder.AppendLine("});");
        builder.AppendLine("</script>");
        return builder.ToString();
    }
    #endregion
}
