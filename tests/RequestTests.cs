/*
 * Drives SLXMLHttpRequest as page script would, against an HttpListener on a free loopback port.
 * The constructor starts the server, sets the page address and starts App so the script alias is
 * registered; Serve answers one request, and a semaphore released by onreadystatechange lets a
 * test wait for the callback.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using SLXMLHttpRequest;
using Xunit;

// Each test starts App as the plug-in does and plays the page against a server on 127.0.0.1.
public class RequestTests : IDisposable
{
    readonly HttpListener server = new HttpListener();
    readonly string root;

    public RequestTests()
    {
        // Binding port 0 lets the OS pick a free port; the probe stops so HttpListener can take
        // it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        root = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        server.Prefixes.Add(root);
        server.Start();
        // The page sits in dir/, so resolving against its folder would give /dir/data.txt, while
        // the relative-URL test expects /data.txt.
        HtmlPage.Document.DocumentUri = new Uri(root + "dir/page.html");
        // Start replaces Application.Current and runs App's Startup again, re-registering the
        // script alias.
        Application.Start(new App());
    }

    public void Dispose() => server.Close();

    /// <summary>
    /// Writes and flushes each array so the body arrives in separate pieces, then closes; no arrays
    /// means an empty body. Returns the request for checks on method, headers and path.
    /// </summary>
    async Task<HttpListenerRequest> Serve(params byte[][] writes)
    {
        HttpListenerContext context = await server.GetContextAsync();
        foreach (byte[] write in writes)
        {
            context.Response.OutputStream.Write(write);
            context.Response.OutputStream.Flush();
        }
        context.Response.Close();
        return context.Request;
    }

    /// <summary>
    /// Each callback releases once, so each Wait consumes one callback's release.
    /// </summary>
    static ScriptObject Signal(SemaphoreSlim called) => new ScriptObject(_ => called.Release());

    [Fact]
    public void StartShowsMainPageWithItsLayoutRoot()
    {
        var page = Assert.IsType<MainPage>(Application.Current.RootVisual);
        Assert.Equal("LayoutRoot", Assert.IsType<Grid>(page.Content).Name);
    }

    [Fact]
    public async Task SendGivesStatusAndBodyWithTheRequestHeader()
    {
        dynamic request = HtmlPage.CreateObject("SLXMLHttpRequest");
        var called = new SemaphoreSlim(0);
        bool onUIThread = false;
        // The stub Dispatcher's thread is not a pool thread, so this records whether the callback
        // ran off the thread pool.
        request.onreadystatechange = new ScriptObject(_ => { onUIThread = !Thread.CurrentThread.IsThreadPoolThread; called.Release(); });
        request.open("DELETE", root + "item");
        request.setRequestHeader("X-Token", "abc");
        Task<HttpListenerRequest> served = Serve(Encoding.ASCII.GetBytes("hello"));
        request.send();
        HttpListenerRequest seen = await served;
        Assert.True(called.Wait(10000));
        Assert.Equal(("DELETE", "abc"), (seen.HttpMethod, seen.Headers["X-Token"]));
        // responseText is the body in Base64, the encoding the next test round-trips.
        Assert.Equal((200, 4, "aGVsbG8="), ((int)request.status, (int)request.readyState, (string)request.responseText));
        Assert.True(onUIThread);

        // The object is reopened after completion; a 404 still reports its status and body.
        request.open("GET", root + "missing");
        Task<HttpListenerContext> missing = server.GetContextAsync();
        request.send();
        HttpListenerContext context = await missing;
        context.Response.StatusCode = 404;
        context.Response.Close(Encoding.ASCII.GetBytes("gone"), false);
        Assert.True(called.Wait(10000));
        Assert.Equal((404, "Z29uZQ=="), ((int)request.status, (string)request.responseText));
    }

    [Fact]
    public async Task ResponseTextDecodesToTheWholeBodyAndIsEmptyForAnEmptyOne()
    {
        dynamic request = HtmlPage.CreateObject("SLXMLHttpRequest");
        var called = new SemaphoreSlim(0);
        request.onreadystatechange = Signal(called);
        byte[] body = new byte[3000];
        new Random(1).NextBytes(body);
        request.open("GET", root + "big");
        // A fixed seed keeps the 3000 bytes repeatable; writes of 1000 and 2000 bytes check that
        // both pieces reach responseText.
        Task<HttpListenerRequest> served = Serve(body[..1000], body[1000..]);
        request.send();
        await served;
        Assert.True(called.Wait(10000));
        Assert.Equal(body, Convert.FromBase64String((string)request.responseText));

        request.open("GET", root + "empty");
        served = Serve();
        request.send();
        await served;
        Assert.True(called.Wait(10000));
        Assert.Equal("", (string)request.responseText);
    }

    [Fact]
    public async Task AbortKeepsALaterResponseFromThePage()
    {
        dynamic request = HtmlPage.CreateObject("SLXMLHttpRequest");
        var called = new SemaphoreSlim(0);
        request.onreadystatechange = Signal(called);
        request.open("GET", root + "slow");
        Task<HttpListenerContext> held = server.GetContextAsync();
        request.send();
        HttpListenerContext context = await held;
        // Either abort returns quietly or it throws a WebException with status RequestCanceled.
        Exception thrown = Record.Exception(() => { request.abort(null, null); });
        if (thrown != null) Assert.Equal(WebExceptionStatus.RequestCanceled, Assert.IsType<WebException>(thrown).Status);
        try { context.Response.Close(Encoding.ASCII.GetBytes("late"), false); } catch (HttpListenerException) { } // the page has gone
        // The late response must not reach the page: no callback within one second and readyState
        // below 4.
        Assert.False(called.Wait(1000));
        Assert.True(request.readyState < 4);
    }

    [Fact]
    public async Task RelativeUrlResolvesAgainstThePageHost()
    {
        dynamic request = HtmlPage.CreateObject("SLXMLHttpRequest");
        var called = new SemaphoreSlim(0);
        request.onreadystatechange = Signal(called);
        request.open("GET", "data.txt");
        Task<HttpListenerRequest> served = Serve();
        request.send();
        Assert.Equal("/data.txt", (await served).Url.AbsolutePath);
        Assert.True(called.Wait(10000));
        Assert.Equal(root + "data.txt", (string)request.urlstring);
    }

    [Fact]
    public async Task RequestCompletesWithNoCallbackSet()
    {
        dynamic request = HtmlPage.CreateObject("SLXMLHttpRequest");
        request.open("GET", root);
        Task<HttpListenerRequest> served = Serve(new byte[] { 1 });
        request.send();
        await served;
        // With no callback, readyState is polled every 100 ms up to 100 times, about 10 s.
        for (int i = 0; i < 100 && request.readyState != 4; i++) await Task.Delay(100);
        Assert.Equal(4, (int)request.readyState);
    }

    [Fact]
    public void MyToUpperGivesUpperCase()
    {
        dynamic request = HtmlPage.CreateObject("SLXMLHttpRequest");
        // Non-ASCII letters are upper-cased too.
        Assert.Equal("ABC DÉ", (string)request.MyToUpper("abc dé"));
    }
}
