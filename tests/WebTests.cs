/*
 * Checks CoroutineHandler.DataConnection, which posts a form to a URL and reports the reply to a
 * callback as text plus a success flag. Each test starts a one-shot local HTTP server and runs
 * engine frames until the callback fires. It then checks that the callback fired only once.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class WebTests : GameTest
{
    /// <summary>
    /// Every callback result is added here, so the count shows whether DataConnection reported more
    /// than once; posted holds the body the server received.
    /// </summary>
    private readonly List<(string text, bool ok)> calls = new List<(string, bool)>();
    private string posted;

    public WebTests()
    {
        // Restart leaves reachability alone, so it is set here to let requests go out, and one
        // test overrides it.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    /// <summary>A listener on 127.0.0.1 that answers each request with status and body, or never when status is 0.</summary>
    private string Serve(int status, string body)
    {
        // Binding to port 0 lets the system pick a free port, which is then released so
        // HttpListener can take it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        new Thread(() =>
        {
            HttpListenerContext context = listener.GetContext();
            posted = new StreamReader(context.Request.InputStream).ReadToEnd();
            // With status 0 the server reads the request but never answers, leaving the client to
            // its own timeout.
            if (status == 0) return;
            context.Response.StatusCode = status;
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }) { IsBackground = true }.Start();
        return url;
    }

    private void Connect(string url)
    {
        WWWForm form = new WWWForm();
        form.AddField("player", "ZED");
        form.AddField("score", "42");
        CoroutineHandler.DataConnection(form, url, (text, ok) => calls.Add((text, ok)));
        while (calls.Count == 0 && Time.time < 30) Engine.Frame();
        // Five more frames after the first callback give a second callback a chance to show up.
        Frames(5);
        Assert.Single(calls);
    }

    [Fact]
    public void A_reply_is_handed_back_once_with_true()
    {
        Connect(Serve(200, "RANK 7"));
        Assert.Equal(("RANK 7", true), calls[0]);
        Assert.Equal("player=ZED&score=42", posted);
    }

    [Fact]
    public void A_reply_with_a_marker_string_gives_false()
    {
        // Any of these strings inside a 200 reply makes the flag false.
        foreach (string marker in new[] { "Not Found", "FLYNN LIVES", "Could not connect" })
        {
            calls.Clear();
            Connect(Serve(200, "x " + marker + " y"));
            Assert.False(calls[0].ok);
        }
    }

    [Fact]
    public void An_error_status_or_a_refused_connection_gives_the_error()
    {
        Connect(Serve(500, "oops"));
        // An error status yields the status line as text, and a refused connection on port 1
        // yields some non-empty error.
        Assert.Equal(("500 Internal Server Error", false), calls[0]);

        calls.Clear();
        Connect("http://127.0.0.1:1/");
        Assert.False(calls[0].ok);
        Assert.False(string.IsNullOrEmpty(calls[0].text));
    }

    [Fact]
    public void No_answer_within_15_seconds_of_game_time_fails()
    {
        Application.targetFrameRate = 60;
        // At 60 frames and a scale of 100, fifteen game seconds pass in few real frames, and the
        // client then gives up with its fixed message.
        Time.timeScale = 100;
        Connect(Serve(0, string.Empty));
        Assert.Equal(("Failed to connect", false), calls[0]);
        Assert.True(Time.time >= 15f);
    }

    [Fact]
    public void No_network_fails_at_once()
    {
        // Without reachability the callback gets an empty string and false right away.
        Application.internetReachability = NetworkReachability.NotReachable;
        Connect("http://127.0.0.1:1/");
        Assert.Equal((string.Empty, false), calls[0]);
    }
}
