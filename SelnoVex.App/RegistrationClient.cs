/*
 * Sends registration actions to the online service as a form post and turns the JSON reply into a
 * result tuple. The caller supplies the action fields; this method adds the machine code and the
 * app version. Success returns the key from the reply. Every failure, including an unreachable
 * service or an unreadable reply, returns a message instead of throwing.
 */
using System.Net.Http;
using System.Text.Json;

namespace SelnoVex.App;

/// <summary>
/// The other end of the online registration service. A licence key
/// cannot be made here: it is signed on that server,
/// so typing one in offline would never work, whatever is printed on the pack.
/// What the dealer enters in <see cref="RegisterWindow"/> is a serial number, and
/// this is how the program turns it into the key.
/// </summary>
public static class RegistrationClient
{
    public static readonly string ServiceUrl = ServiceSettings.At("https://www.labelshop.example/label-registration/api.php");
    public const string WebPage    = "https://www.labelshop.example/label-registration/register.php";
    public const string SalesEmail = "support@labelshop.example";

    static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

    /// <summary>
    /// activate, verify, deactivate or tune, plus serial, machine, replacing and
    /// computer_name. Returns the key on success, otherwise a sentence the dealer
    /// can act on.
    /// </summary>
    public static async Task<(bool ok, string key, string error)> PostAsync(Dictionary<string, string> fields)
    {
        // Written into the caller's dictionary and overwrites any machine value already there, so
        // the service always receives this PC's code.
        fields["machine"] = AppServices.MachineCode;
        fields["app_version"] = typeof(RegistrationClient).Assembly.GetName().Version?.ToString(3) ?? "";
        try
        {
            using var response = await Http.PostAsync(ServiceUrl, new FormUrlEncodedContent(fields!));
            // An HTTP error status does not throw here, so its body is still parsed for an error
            // message.
            var body = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(body);
            var root = doc.RootElement;
            // A non-JSON body or a non-boolean "ok" throws and ends in the last catch. An "ok"
            // reply with no key still counts as success, with an empty key.
            if (root.TryGetProperty("ok", out var ok) && ok.GetBoolean())
                return (true, root.TryGetProperty("key", out var k) ? k.GetString() ?? "" : "", "");
            return (false, "", root.TryGetProperty("error", out var e)
                ? e.GetString()
                : "The registration service gave an answer that could not be read.");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return (false, "", "The registration service cannot be reached. Check this PC is connected to the internet, or use \"Register on another device\".");
        }
        catch (Exception)
        {
            return (false, "", "The registration service gave an answer that could not be read. Please try again later.");
        }
    }
}
