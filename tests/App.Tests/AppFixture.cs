using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Android.StandIn;
using Xunit;

namespace App.Tests;

/// <summary>
/// One app per test process, as on a phone: a fresh data folder (HOME), the app's addresses pointed
/// at a free local port, the app started the way the device program starts it, then the back-end
/// replacement started on that port. Tests share it, so they run in one collection.
/// </summary>
public sealed class AppFixture : IDisposable
{
    readonly Process _server;
    readonly List<string> _serverLog = new();
    readonly string _home;

    public AppFixture()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "App.slnx")))
            root = Path.GetDirectoryName(root);
        var serverDll = Directory.GetFiles(Path.Combine(root, "stubs", "Server", "bin"), "Server.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var url = $"http://127.0.0.1:{port}";

        _home = Directory.CreateTempSubdirectory("app-home-").FullName;
        Environment.SetEnvironmentVariable("HOME", _home);
        Environment.SetEnvironmentVariable("APP_CONFIG_URI", url + "/api/config");
        Environment.SetEnvironmentVariable("APP_GEOIP_URI", url + "/v1/ip/geo.json");

        // The phone starts before its server listens: its first registration fails and is handed to
        // the background worker, which registers it once the server is up.
        Phone.Start();
        if (!SpinWait.SpinUntil(() => Host.ServicesBusy, TimeSpan.FromSeconds(30)))
            throw new InvalidOperationException("the failed registration was not handed to the worker");

        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var arg in new[] { serverDll, Path.Combine(root, "stubs", "Server", "data.json"), "--urls", url })
            start.ArgumentList.Add(arg);
        _server = Process.Start(start);
        var listening = new TaskCompletionSource();
        _server.OutputDataReceived += (s, e) =>
        {
            if (e.Data == null) return;
            lock (_serverLog) _serverLog.Add(e.Data);
            if (e.Data.Contains("listening on")) listening.TrySetResult();
        };
        _server.BeginOutputReadLine();
        if (!listening.Task.Wait(TimeSpan.FromSeconds(30)))
            throw new InvalidOperationException("the server replacement did not start");

        // Registration runs on its own thread; it ends with the messaging token sent to the server.
        if (!SpinWait.SpinUntil(() => ServerLog.Any(line => line.StartsWith("PUT /api/config/notificationToken")), TimeSpan.FromSeconds(30)))
            throw new InvalidOperationException("the app did not register with the server replacement");
        Host.Wait();
    }

    /// <summary>What the server printed so far (one line per request and per action).</summary>
    public string[] ServerLog { get { lock (_serverLog) return _serverLog.ToArray(); } }

    /// <summary>Waits until the server logs a line holding TEXT after line MARK.</summary>
    public void ServerSaid(int mark, string text) =>
        Assert.True(SpinWait.SpinUntil(() => ServerLog.Skip(mark).Any(l => l.Contains(text)), TimeSpan.FromSeconds(10)),
            $"the server did not log \"{text}\":\n{string.Join("\n", ServerLog.Skip(mark))}");

    /// <summary>An operator line on the server's standard input, e.g. a council's response.</summary>
    public void Operator(string line)
    {
        var before = ServerLog.Length;
        _server.StandardInput.WriteLine(line);
        SpinWait.SpinUntil(() => ServerLog.Length > before, TimeSpan.FromSeconds(5));
    }

    public void Dispose()
    {
        _server.Kill(true);
        _server.Dispose();
        Directory.Delete(_home, true);
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }
