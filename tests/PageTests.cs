/*
 * Starts the site through the run script found above the test binaries, on a free loopback port,
 * and shares that single server with all PageTests tests as an xUnit class fixture. The
 * constructor polls the line page until it answers, and Dispose stops the process. Each test
 * requests a chart page with comma-separated names and values in the query string. It then checks
 * the HTML for the container size and the generated chart data, sometimes also fetching each
 * included file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>The site as ./run serves it, on a free loopback port, stopped by its process id.</summary>
public class Site : IDisposable
{
    public readonly HttpClient Client;
    private readonly Process m_Run;

    public Site()
    {
        string root = AppContext.BaseDirectory;
        // Climbs one directory at a time from the output directory. Trimming the trailing slash
        // makes GetDirectoryName step up a level instead of only dropping the slash.
        while (!File.Exists(Path.Combine(root, "run")))
        {
            root = Path.GetDirectoryName(root.TrimEnd('/'));
        }
        // Port 0 lets the OS pick a free port. The listener is stopped straight away so run can
        // bind that port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        this.m_Run = Process.Start(Path.Combine(root, "run"), port.ToString());
        this.Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port) };
        // Polls once a second for up to five minutes, failing early if run has already exited.
        DateTime end = DateTime.Now.AddMinutes(5);
        while (!this.Answers(PageTests.Line + "?width=1&height=1&maxvalue=1&pointername=a&pointergroup=a&pointervalue=1"))
        {
            Assert.False(this.m_Run.HasExited || DateTime.Now > end, "./run did not serve the line page");
            Thread.Sleep(1000);
        }
    }

    private bool Answers(string url)
    {
        try
        {
            // Connection failures surface from Result as AggregateException and count as not yet
            // serving, like a non-success status.
            return this.Client.GetAsync(url).Result.IsSuccessStatusCode;
        }
        catch (AggregateException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        // kill sends its default termination signal to run's process id. The second wait then lets
        // the process finish exiting.
        Process.Start("kill", this.m_Run.Id.ToString()).WaitForExit();
        this.m_Run.WaitForExit();
    }
}

public class PageTests : IClassFixture<Site>
{
    public const string Line = "/Common/UserControls/flotr/line.aspx";
    public const string Pie = "/Common/UserControls/flotr/pie.aspx";
    private readonly Site m_Site;

    public PageTests(Site site)
    {
        this.m_Site = site;
    }

    private string Get(Uri url)
    {
        HttpResponseMessage response = this.m_Site.Client.GetAsync(url).Result;
        Assert.True(response.StatusCode == HttpStatusCode.OK, url + " answered " + response.StatusCode);
        return response.Content.ReadAsStringAsync().Result;
    }

    /// <summary>Gets the page, and every script and stylesheet it includes.</summary>
    private string GetWithIncludes(string url, int includes)
    {
        Uri page = new Uri(this.m_Site.Client.BaseAddress, url);
        string html = this.Get(page);
        MatchCollection found = Regex.Matches(html, "(?:src|href)=\"([^\"]+)\"");
        Assert.Equal(includes, found.Count);
        foreach (Match include in found)
        {
            this.Get(new Uri(page, include.Groups[1].Value));
        }
        return html;
    }

    [Fact]
    public void LinePageDrawsEachSeriesWithFlotr()
    {
        string html = this.GetWithIncludes(Line + "?width=500&height=300&maxvalue=10&pointername=Jan,Feb,Mar,Apr&pointergroup=O%27Neil,Costs&pointervalue=1,5,3,8;4,x,6,2", 6);
        Assert.Contains("id=\"divContainer\" style=\"width:500px;height:300px\"", html);
        Assert.Contains("s1={label:'O\\u0027Neil',data:[\n[0,1]\n,\n[1,5]\n,\n[2,3]\n,\n[3,8]\n]}", html);
        Assert.Contains("s2={label:'Costs',data:[\n[0,4]\n,\n[1,null]\n,\n[2,6]\n,\n[3,2]\n]}", html);
        Assert.Contains("Flotr.draw($('divContainer'), [\ns1\n,\ns2\n]", html);
        Assert.Contains("max: 10 }", html);
    }

    [Fact]
    public void LinePageKeepsEveryJthLabelOfTenOrMore()
    {
        string names = string.Join(",", Enumerable.Range(0, 25).Select(i => "n" + i));
        string html = this.Get(new Uri(this.m_Site.Client.BaseAddress, Line + "?width=500&height=300&maxvalue=10&pointergroup=a&pointervalue=1&pointername=" + names));
        // Picks the index and label pairs of the axis ticks. With 25 names, only n0, n2 through
        // n24 should keep their text.
        string[] labels = Regex.Matches(html, @"\[\d+,'([^']*)'\]").Select(m => m.Groups[1].Value).ToArray();
        Assert.Equal(Enumerable.Range(0, 25).Select(i => i % 2 == 0 ? "n" + i : ""), labels);
    }

    [Fact]
    public void PiePageDrawsEachSliceWithJqPlot()
    {
        // Here x again becomes null, and the page should include five files.
        string html = this.GetWithIncludes(Pie + "?width=500&height=300&pointername=Tea,O%27Neil,Milk&pointervalue=3,x,2", 5);
        Assert.Contains("id=\"divContainer\" style=\"width:500px;height:300px;margin-top:10px\"", html);
        Assert.Contains("$.jqplot('divContainer', [[['Tea',3],['O\\u0027Neil',null],['Milk',2]]]", html);
    }
}
