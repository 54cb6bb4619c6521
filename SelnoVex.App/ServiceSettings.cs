/*
 * Where the online services are reached. SELNOVEX_SERVICES, when set, replaces the scheme and host
 * of each service address (for example http://localhost:8765), so the registration and Pro key
 * requests can go to the stand-in in stubs/ on this machine. The path stays as it is.
 */
namespace SelnoVex.App;

public static class ServiceSettings
{
    public static string At(string url) =>
        Environment.GetEnvironmentVariable("SELNOVEX_SERVICES") is { Length: > 0 } host
            ? host.TrimEnd('/') + new Uri(url).PathAndQuery
            : url;
}
