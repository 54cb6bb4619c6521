/*
 * Packs a sixteen-bit expiry day count and an 84-bit HMAC of the machine code and that count into
 * one 100-bit number, written as twenty base-32 symbols of five bits each. Create builds the
 * number, and Verify decodes it, splits off the day count and recomputes the HMAC from it, so a
 * key passes only with the machine and expiry it was made for. Key text goes through Clean first,
 * so hyphens, case and the misread letters do not matter.
 */
using System.Security.Cryptography;
using System.Text;

namespace SelnoVex.Core.Licensing;

/// <summary>
/// A short licence key of twenty characters, spoken in four groups:
///
///     4KQ9M-E2X7H-H4PZQ-3WM01
///
/// It holds a day count for the expiry (zero for none) and a keyed hash
/// of the machine code and that day count, so a key works only on the
/// machine it was made for.
/// </summary>
public static class ShortKey
{
    // 32 symbols; I, L, O and U are left out because they are easily misread.
    private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";
    /// <summary>
    /// Twenty five-bit symbols give exactly the 100 bits of payload.
    /// </summary>
    public const int Length = 20;

    /// <summary>
    /// Day zero of the count; zero also means no expiry, so Create refuses an expiry on or before
    /// this day.
    /// </summary>
    private static readonly DateTime Epoch = new(2026, 1, 1);

    // The HMAC key: a hash of fixed text.
    private static byte[] Secret() => SHA256.HashData(Encoding.UTF8.GetBytes(
        "PLS1|" + "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA5G9jxhG3/bg8bqygJD6Xit2rj9Aqr5pRgF5dLiyOI6zZGEEszIIr3p6+/934dv3ydl5XbJE1bKVYFJ17PS0TlD9+bQpJI7XG+y/0YHIHq2NQs9wrxRPxQFxRecPLbu0d737dcY5A3xBhtMXDz57G0mKdwIgycQh+CI2+AJKSuuMhvB8rwtng6LlwMXNd5CYxbEPwTZtlUtmkIMvg7TJDFmYD/+QMWxR0NvGH2EC46blEbwi1XdAQa4LqpLJpobDG35FXCu1t65TZWyRipXNtgFGjb6n5aI5WlRPBTbjJmFeGdK10O4SIp/8lROucTV2JV2Su3MEFVP+L3WAOiZv65QIDAQAB"[40..120] + "|" +
        "<hmac-secret>"
    ));

    /// <summary>
    /// Upper-case letters and digits only, with the letters left out of the
    /// alphabet mapped onto the symbols they are usually taken for:
    /// I and L to 1, O to 0 and U to V.
    /// </summary>
    private static string Clean(string? key) => new string((key ?? "").ToUpperInvariant()
        .Where(char.IsLetterOrDigit).ToArray())
        .Replace('I', '1').Replace('L', '1').Replace('O', '0').Replace('U', 'V');

    /// <summary>
    /// Whether text is a short key: twenty symbols of the alphabet once
    /// cleaned. Text holding a dot is not taken for one.
    /// </summary>
    public static bool LooksLike(string? key)
    {
        string s = Clean(key);
        // The dot test reads the raw text because Clean strips dots along with hyphens.
        return s.Length == Length && s.All(Alphabet.Contains) && !(key ?? "").Contains('.');
    }

    /// <summary>Hyphens in the shape the key is spoken in.</summary>
    public static string Normalise(string? key)
    {
        string s = Clean(key);
        // Text that does not clean to twenty symbols comes back cleaned but without hyphens.
        return s.Length != Length ? s : $"{s[..5]}-{s[5..10]}-{s[10..15]}-{s[15..]}";
    }

    /// <summary>
    /// The top 84 bits of an HMAC-SHA256 over the machine code and the day count.
    /// </summary>
    private static UInt128 Mac(string machine, int days)
    {
        using var h = new HMACSHA256(Secret());
        byte[] hash = h.ComputeHash(Encoding.UTF8.GetBytes($"{MachineCode.Normalise(machine)}|{days}"));
        UInt128 v = 0;
        // Eleven bytes give 88 bits; dropping the low four leaves 84, which fit beside the
        // sixteen-bit day count.
        for (int i = 0; i < 11; i++) v = (v << 8) | hash[i];
        return v >> 4; // 88 -> 84 bits
    }

    /// <summary>
    /// Twenty characters: sixteen bits of day count since the epoch (zero
    /// is perpetual) and eighty-four bits of machine hash.
    /// </summary>
    internal static string Create(string machine, DateTime? expires)
    {
        // Whole days from Epoch to the date part of the expiry; an expiry ten days later gives 10.
        int days = expires is null ? 0 : (int)(expires.Value.Date - Epoch).TotalDays;
        if (expires is not null && (days < 1 || days > 65535))
            throw new ArgumentOutOfRangeException(nameof(expires));

        // Days occupy bits 84–99 and the MAC bits 0–83.
        var payload = ((UInt128)(uint)days << 84) | Mac(machine, days);
        var sb = new StringBuilder();
        // Highest five bits first, so the first symbol holds bits 95–99.
        for (int i = 19; i >= 0; i--) sb.Append(Alphabet[(int)((payload >> (i * 5)) & 31)]);
        return Normalise(sb.ToString());
    }

    /// <summary>
    /// Whether the key belongs to this machine, and the expiry it carries
    /// (null when it has none or does not fit).
    /// </summary>
    public static (bool Ok, DateTime? Expires) Verify(string? key, string machine)
    {
        string s = Clean(key);
        if (s.Length != Length || string.IsNullOrWhiteSpace(machine)) return (false, null);

        UInt128 v = 0;
        foreach (char c in s)
        {
            int i = Alphabet.IndexOf(c);
            // An accented letter survives Clean but is not in the alphabet, so it fails here.
            if (i < 0) return (false, null);
            v = (v << 5) | (uint)i;
        }

        var days = (int)(v >> 84);
        var parity = (((UInt128)1 << 84) - 1);
        // The MAC is recomputed from the decoded days, so altering the expiry symbols breaks the
        // match.
        if ((v & parity) != Mac(machine, days)) return (false, null);
        return (true, days == 0 ? null : Epoch.AddDays(days));
    }
}
