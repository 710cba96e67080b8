// Base of the tests' stand-in servers: an HttpListener on a free 127.0.0.1 port (reached through
// UnityWebRequest.HostMap), each request answered by Answer on a background task.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public abstract class LocalServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();

    /// <summary>"127.0.0.1:port", for UnityWebRequest.HostMap.</summary>
    public readonly string Address;

    protected LocalServer()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add("http://" + Address + "/");
        listener.Start();
        Task.Run(Serve);
    }

    /// <summary>The status and body that answer a request.</summary>
    protected abstract (int status, string body) Answer(HttpListenerRequest request);

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            var (status, body) = Answer(context.Request);
            context.Response.StatusCode = status;
            context.Response.Close(Encoding.UTF8.GetBytes(body), false);
        }
    }

    public void Dispose() => listener.Close();

    /// <summary>Runs frames, giving the server time to answer, until done holds.</summary>
    public static void Until(Func<bool> done)
    {
        for (int i = 0; i < 1000 && !done(); i++) { Engine.RunFrame(); Thread.Sleep(5); }
        Assert.True(done());
    }
}
