/*
 * Turns a raw machine ID into a short PC code and compares codes that were written down by hand.
 * From hashes a prefixed, trimmed, lower-cased ID and spells 60 bits of the SHA-256 digest in a
 * 32-symbol alphabet as three dashed groups of four. Normalise maps common misreadings back to the
 * alphabet and puts the dashes back, and Same compares two normalised codes.
 */
using System.Security.Cryptography;
using System.Text;

namespace SelnoVex.Core.Licensing;

/// <summary>
/// This PC's code — short enough to read out over the phone, and the same
/// after any number of restarts.
///
/// <para>It is a SHA-256 digest of the machine's ID, written as twelve
/// characters from an alphabet without I, L, O and U.</para>
/// </summary>
public static class MachineCode
{
    /// <summary>
    /// The 32 symbols let each character take exactly five bits.
    /// </summary>
    private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ"; // 32: no I L O U

    /// <summary>
    /// Trimming and lower-casing first mean the same ID in any case, or with stray spaces, gives
    /// the same code.
    /// </summary>
    public static string From(string rawId)
    {
        var h = SHA256.HashData(Encoding.UTF8.GetBytes("SelnoVex|" + (rawId ?? "").Trim().ToLowerInvariant()));
        var s = new StringBuilder();
        // Only the first eight digest bytes are read, in the machine's byte order, and twelve
        // characters use 60 of their 64 bits.
        ulong bits = BitConverter.ToUInt64(h, 0);
        for (int i = 0; i < 12; i++)
        {
            // Dashes go before the fifth and ninth characters, giving XXXX-XXXX-XXXX.
            if (i == 4 || i == 8) s.Append('-');
            // The low five bits pick a symbol, then the shift brings up the next five.
            s.Append(Alphabet[(int)(bits & 31)]);
            bits >>= 5;
        }
        return s.ToString();
    }

    /// <summary>
    /// Back to a comparable form with the dashes and any spaces removed and the
    /// few easy misreadings fixed (O as 0; I, L as 1; U as V).
    /// </summary>
    public static string Normalise(string? code)
    {
        // Keeps letters and digits only, in upper case. Example: "abcd efgh-ijkl" becomes
        // "ABCDEFGHIJKL", then "ABCDEFGH1JK1".
        string s = new string((code ?? "").ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray())
            .Replace('I', '1').Replace('L', '1').Replace('O', '0').Replace('U', 'V');
        // Only a twelve-character result gets its dashes back ("ABCD-EFGH-1JK1"); any other length
        // comes back without them.
        return s.Length == 12 ? s[..4] + "-" + s[4..8] + "-" + s[8..] : s;
    }

    /// <summary>True when two codes are the same machine, however they were written down.</summary>
    public static bool Same(string? a, string? b) => Normalise(a) == Normalise(b) && Normalise(a).Length > 0;
}
