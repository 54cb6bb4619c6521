/*
 * STAND-IN for the online registration service and the shop's Pro key service. It runs on this
 * machine (point the App at it with SELNOVEX_SERVICES=http://localhost:PORT). It never registers
 * and never sells: every registration request is refused, and every Pro key request answers that
 * the order is not paid. It makes no keys.
 */
using System.Net;
using System.Text;

namespace SelnoVex.Stubs;

public sealed class OnlineServicesStandIn : IDisposable
{
    private readonly HttpListener _http = new();

    public string BaseUrl { get; }

    public OnlineServicesStandIn(int port)
    {
        BaseUrl = $"http://localhost:{port}";
        _http.Prefixes.Add(BaseUrl + "/");
        _http.Start();
        _ = Serve();
    }

    private async Task Serve()
    {
        try
        {
            while (true)
            {
                var ctx = await _http.GetContextAsync();
                string body = ctx.Request.Url!.AbsolutePath.Contains("pro-key")
                    ? "{\"ok\":false,\"paid\":false}"
                    : "{\"ok\":false,\"error\":\"The registration service refused this request.\"}";
                var bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.ContentType = "application/json";
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
        }
        catch (HttpListenerException) { }
        catch (ObjectDisposedException) { }
    }

    public void Dispose() => _http.Close();
}
