/*
 * Decides what an install may do from a Pro key, a Lite registration key, this PC's code and the
 * trial start date. Evaluate calls Check for the Pro key and CheckLite for the Lite key, then
 * picks Licensed, Trial, Lite or Unregistered, and carries any Pro-key problem text into the
 * message; LicenseInfo's computed properties turn that state into the print and Pro switches. A
 * long key is a prefix, then a Base64url payload and signature joined by a dot, signed with RSA
 * PKCS#1 v1.5 over SHA-256. CreateKey and CreateLiteKey build keys from a PKCS#8 private key, the
 * checks verify them against the built-in public keys, and short Pro keys go to ShortKey instead.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace SelnoVex.Core.Licensing;

/// <summary>What this install is licensed to do, and why not.</summary>
public sealed class LicenseInfo
{
    public LicenseState State { get; init; }
    public string Customer { get; init; } = "";
    public string Edition { get; init; } = "";
    /// <summary>
    /// Defaults to 1; only the long Pro key path reads a seat count from the key.
    /// </summary>
    public int Seats { get; init; } = 1;
    /// <summary>
    /// Null means no end date. Check compares this by calendar day, so a licence still works on the
    /// day it ends.
    /// </summary>
    public DateTime? Expires { get; init; }
    /// <summary>
    /// Set only on Trial results; every other state leaves it at 0.
    /// </summary>
    public int TrialDaysLeft { get; init; }
    public string Message { get; init; } = "";

    /// <summary>The PC this Pro licence is for (three groups of four characters), or blank if it is not tied to one.</summary>
    public string Machine { get; init; } = "";

    /// <summary>Who a free licence signed up with (Lite is tied to PC + email).</summary>
    public string Email { get; init; } = "";

    /// <summary>True once this PC has had its Pro trial.</summary>
    public bool TrialUsed { get; init; }

    /// <summary>Printing is allowed.</summary>
    public bool CanPrint => State is LicenseState.Licensed or LicenseState.Trial or LicenseState.Lite;

    /// <summary>The paid line is on: a Pro licence or the Pro trial.</summary>
    public bool IsPro => State is LicenseState.Licensed or LicenseState.Trial;

    /// <summary>A free or paid registration is on file (everything but <see cref="LicenseState.Unregistered"/>).</summary>
    public bool IsRegistered => State != LicenseState.Unregistered;

    /// <summary>A short name for the title bar and Help.</summary>
    public string EditionName => State switch
    {
        LicenseState.Licensed => "Pro",
        LicenseState.Trial => "Pro trial",
        LicenseState.Lite => "Lite",
        _ => "Not registered",
    };
}

/// <summary>
/// Makes and checks licence keys offline: a key is an RSA signature over a
/// small text line, checked against a public key built into the program.
/// </summary>
public static class LicenseService
{
    /// <summary>How long a Pro trial runs.</summary>
    public const int TrialDays = 30;

    /// <summary>What a Pro key starts with. Lets a key tell Pro from Lite when both are pasted in.</summary>
    public const string Prefix = "PLP1-";

    /// <summary>
    /// What a Lite key starts with. Lite keys are checked only by CheckLite against LitePublicKey,
    /// so one cannot pass the Pro checks in Check.
    /// </summary>
    public const string LitePrefix = "PLL1-";

    /// <summary>RSA public key for Pro keys, SubjectPublicKeyInfo DER, as Base64.</summary>
    public static string PublicKey { get; set; } =
        "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA5G9jxhG3/bg8bqygJD6Xit2rj9Aqr5pRgF5dLiyOI6zZGEEszIIr3p6+/934dv3ydl5XbJE1bKVYFJ17PS0TlD9+bQpJI7XG+y/0YHIHq2NQs9wrxRPxQFxRecPLbu0d737dcY5A3xBhtMXDz57G0mKdwIgycQh+CI2+AJKSuuMhvB8rwtng6LlwMXNd5CYxbEPwTZtlUtmkIMvg7TJDFmYD/+QMWxR0NvGH2EC46blEbwi1XdAQa4LqpLJpobDG35FXCu1t65TZWyRipXNtgFGjb6n5aI5WlRPBTbjJmFeGdK10O4SIp/8lROucTV2JV2Su3MEFVP+L3WAOiZv65QIDAQAB";

    /// <summary>
    /// RSA public key for Lite registration keys, in the same DER Base64 form as PublicKey.
    /// </summary>
    public static string LitePublicKey { get; set; } =
        "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAvO+TlgvQv5tUv9gTO4+8PnfvMQ+4OMUtMIKZKvi4iuKMjfjiQ9IGWqdyqefO4Wnhg/6sg4wET2QgT7DHxazcSPrG5aij1S+uUzIOxhsnRzUT9eBPM2VagZJ976KYMXdRmttiLN9apkON3B1Wa8Ev0KwJzhxrCs9NmFXdNvqa8q5QmSBDH2ENV7ipHbbn+8s9K6pWvwlkOl/dcqCRtTfdVmMWSW2SshQfmogVd6rj3ZkUB+ErJxtdBSmDLJEsoUAARNciicjdjIGrk0XcKfjK3ux37BGOpiVaw5aQpN/KuAuGz6WxH003N3UjnI58xhskkJ7TKbsaim0QqDW86AyHTQIDAQAB";

    /// <summary>
    /// Base64url without padding: '+' and '/' become '-' and '_' and '=' is dropped, so five bytes
    /// give 7 characters instead of 8.
    /// </summary>
    public static string Encode(byte[] b) =>
        Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public static byte[] Decode(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        // Puts back the padding Encode dropped: a 7-character string gets (4 − 3) % 4 = 1 '=', and
        // an 8-character string gets none.
        return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
    }

    // ---------------------------------------------------------------- minting
    /// <summary>Gives a <b>Pro</b> key; <paramref name="machine"/> ties it to one PC's code.</summary>
    public static string CreateKey(string privateKeyPkcs8Base64, string customer, string edition,
                                   int seats, DateTime? expires, string? machine = null)
    {
        // The payload is customer|edition|seats|yyyy-MM-dd or "never", then optionally |machine. A
        // '|' in the customer name becomes '/' so the fields stay in place, and the machine code
        // is normalised so Check can compare it.
        string payload = $"{customer.Replace("|", "/")}|{edition}|{seats}|"
            + (expires is null ? "never" : expires.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))
            + (string.IsNullOrWhiteSpace(machine) ? "" : "|" + MachineCode.Normalise(machine));
        using var rsa = RSA.Create();
        // The private key is PKCS#8 DER in ordinary Base64, not the URL form used for the key
        // text.
        rsa.ImportPkcs8PrivateKey(Convert.FromBase64String(privateKeyPkcs8Base64), out _);
        var bytes = Encoding.UTF8.GetBytes(payload);
        var sig = rsa.SignData(bytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The dot is not in the Base64url alphabet, so Check can split the payload from the
        // signature without ambiguity.
        return Prefix + Encode(bytes) + "." + Encode(sig);
    }

    // ---------------------------------------------------------------- checking
    /// <summary>
    /// Works out this PC's licence from the two keys the operator can enter:
    /// <list type="number">
    /// <item>A valid <b>Pro key</b> for this PC → <see cref="LicenseState.Licensed"/>.</item>
    /// <item>A <b>Lite</b> registration for this PC → the Pro trial while it lasts, then <see cref="LicenseState.Lite"/>.</item>
    /// <item>Nothing valid → <see cref="LicenseState.Unregistered"/>.</item>
    /// </list>
    /// </summary>
    public static LicenseInfo Evaluate(string? proKey, string? liteKey, string? machine, DateTime? trialStart, DateTime now)
    {
        // A Pro key that is not right for this PC gets told, even when a Lite account is on the same PC.
        var proTrouble = "";
        // A blank Pro key skips Check, which would otherwise report a trial.
        if (!string.IsNullOrWhiteSpace(proKey))
        {
            // Check's own trial branch runs only for a blank key, which is ruled out here, so
            // passing now as the first-run date has no effect.
            var pro = Check(proKey!, now, now, machine);
            // Only a working Pro key returns here. An expired, invalid or wrong-PC key falls
            // through to the Lite and trial checks with its message kept.
            if (pro.State == LicenseState.Licensed)
            {
                // A Pro key without a name takes the name from a Lite registration on this PC.
                if (pro.Customer.Length == 0 && !string.IsNullOrWhiteSpace(liteKey))
                {
                    // The name is borrowed only when the Lite key is valid for this same PC.
                    var l = CheckLite(liteKey!, machine);
                    if (l is not null && l.State == LicenseState.Lite)
                    {
                        // The business name is used when given, otherwise the e-mail.
                        var who = l.Customer.Length > 0 ? l.Customer : l.Email;
                        return new LicenseInfo
                        {
                            State = pro.State,
                            Customer = who,
                            Email = l.Email,
                            Edition = "Pro",
                            Expires = pro.Expires,
                            Machine = pro.Machine,
                            Message = "Licensed to " + who + " (Pro)"
                                + (pro.Expires is null ? "" : ", until " + pro.Expires.Value.ToString("dd MMM yyyy")),
                        };
                    }
                }
                // Either the key has its own customer name or no valid Lite registration was
                // found, so Check's result stands.
                return pro;
            }
            // The trailing space joins this to the next message; Trim removes it when nothing
            // follows.
            proTrouble = pro.Message + " ";
        }

        // Counted in whole calendar days, so a trial started nine days ago has 30 − 9 = 21 days
        // left. From day 30 the count is 0 or less, and the trial is over.
        var trialDaysLeft = trialStart is null
            ? 0
            : TrialDays - (int)(now.Date - trialStart.Value.Date).TotalDays;
        // Any recorded start counts as used, even while days remain.
        var trialUsed = trialStart is not null;
        // A blank Lite key gives null, which makes liteOk false.
        var liteInfo = string.IsNullOrWhiteSpace(liteKey) ? null : CheckLite(liteKey!, machine);
        var liteOk = liteInfo?.State == LicenseState.Lite;

        // The trial needs a valid Lite registration. In this branch any Pro-key message is not
        // shown.
        if (liteOk && trialDaysLeft > 0)
            return new LicenseInfo
            {
                State = LicenseState.Trial, TrialDaysLeft = trialDaysLeft, TrialUsed = true,
                Email = liteInfo!.Email, Customer = liteInfo.Customer, Edition = "Pro trial",
                Message = $"Pro trial: {trialDaysLeft} day{(trialDaysLeft == 1 ? "" : "s")} left",
            };
        // Once the trial is over, or when it was never started, a valid registration gives Lite.
        if (liteOk)
            return new LicenseInfo
            {
                State = LicenseState.Lite, TrialUsed = trialUsed,
                Email = liteInfo!.Email, Customer = liteInfo.Customer, Machine = liteInfo.Machine, Edition = "Lite",
                Message = (proTrouble + liteInfo.Message).Trim(),
            };
        // Reached with no valid Lite key; an invalid Lite key's own message is not shown, only the
        // Pro-key trouble and the register prompt.
        return new LicenseInfo
        {
            State = LicenseState.Unregistered, TrialUsed = trialUsed, Edition = "",
            Message = (proTrouble + "Register free to save and print labels.").Trim(),
        };
    }

    /// <summary>
    /// A blank key reports a trial counted from firstRun. Otherwise the key is refused if it has
    /// the "PL1-" prefix, checked as a short PC-bound key, or checked as a signed long key.
    /// </summary>
    public static LicenseInfo Check(string key, DateTime firstRun, DateTime now, string? machine = null)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            // The day count works as in Evaluate: 30 minus whole days since the first run.
            var left = TrialDays - (int)(now.Date - firstRun.Date).TotalDays;
            return left > 0
                ? new LicenseInfo { State = LicenseState.Trial, TrialDaysLeft = left,
                                    Message = $"Trial: {left} day{(left == 1 ? "" : "s")} left" }
                : new LicenseInfo { State = LicenseState.TrialExpired,
                                    Message = "The 30-day trial has ended. Enter a licence key to keep printing." };
        }
        // Any failure below, such as bad Base64, a missing part, or a bad date or number, ends in
        // the catch as Invalid.
        try
        {
            key = key.Trim();
            // Keys starting "PL1-" are refused with their own message before any other check.
            if (key.StartsWith("PL1-"))
                return new LicenseInfo { State = LicenseState.Invalid,
                    Message = "This is a SelnoVex (version 1) key. SelnoVex Designer Pro needs a Pro key." };

            // A key without the Pro prefix that ShortKey.LooksLike accepts is checked against the
            // PC code, so the code must be given.
            if (!key.StartsWith(Prefix) && ShortKey.LooksLike(key))
            {
                if (string.IsNullOrWhiteSpace(machine))
                    return new LicenseInfo { State = LicenseState.Invalid,
                        Message = "A short key is checked against a PC code: give the PC code as well." };
                // Verify gives whether the key matches this PC and an optional end date.
                var (okPc, exPc) = ShortKey.Verify(key, machine!);
                // The normalised code is what the messages and the Machine field show.
                var fpPc = MachineCode.Normalise(machine);
                if (!okPc)
                    return new LicenseInfo { State = LicenseState.Invalid,
                        Message = $"This Pro key is not right for this PC (code {fpPc}). Check each letter and number, or contact GarsaVik." };
                // Expiry counts only after the end day, so the end day itself is still Licensed.
                var expiredPc = exPc.HasValue && now.Date > exPc.Value;
                return new LicenseInfo
                {
                    State = expiredPc ? LicenseState.LicenseExpired : LicenseState.Licensed,
                    Edition = "Pro", Expires = exPc, Machine = fpPc,
                    Message = !expiredPc
                        ? "Pro licence for this PC" + (exPc is null ? "" : $", until {exPc:dd MMM yyyy}")
                        : $"This Pro licence ended on {exPc:dd MMM yyyy}.",
                };
            }

            // Any other text without the Pro prefix is refused through the catch.
            if (!key.StartsWith(Prefix)) throw new FormatException();
            // A key with no dot leaves parts[1] out of range, which also ends in the catch.
            var parts = key[Prefix.Length..].Split('.');
            var payload = Decode(parts[0]);
            var sig = Decode(parts[1]);
            using var rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKey), out _);
            // The signature covers the raw payload bytes, so any change to the payload fails here.
            if (!rsa.VerifyData(payload, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                return new LicenseInfo { State = LicenseState.Invalid, Message = "This licence key is not valid." };

            var f = Encoding.UTF8.GetString(payload).Split('|');
            // The fifth field, the PC code, is optional.
            var fprint = f.Length > 4 ? f[4] : "";
            // The PC is compared only when the key names one and a machine is given. A key without
            // a code, or a call with a null machine, skips this check.
            if (fprint.Length > 0 && machine is not null && !MachineCode.Same(fprint, machine))
                return new LicenseInfo { State = LicenseState.Invalid, Customer = f[0], Machine = fprint,
                    Message = "This Pro key was made for another PC (" + fprint + "). This PC's code is " +
                              MachineCode.Normalise(machine) + ". Contact GarsaVik to move the licence." };
            // "never" means no end date; any other text must be exactly yyyy-MM-dd or the parse
            // throws into the catch.
            DateTime? exp = f[3] == "never" ? null
                : DateTime.ParseExact(f[3], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // The seat count is parsed with the invariant culture, and the state is Licensed
            // unless the end day has passed.
            var lic = new LicenseInfo
            {
                Customer = f[0],
                Edition = f[1],
                Seats = int.Parse(f[2], CultureInfo.InvariantCulture),
                Expires = exp,
                State = exp is not null && now.Date > exp.Value
                    ? LicenseState.LicenseExpired : LicenseState.Licensed,
            };
            // Copies the result and adds the message, which says "expired" or gives the renewal
            // date.
            return new LicenseInfo
            {
                State = lic.State, Customer = lic.Customer, Edition = lic.Edition,
                Seats = lic.Seats, Expires = exp, Machine = fprint,
                Message = lic.State == LicenseState.LicenseExpired
                    ? $"Licence for {lic.Customer} expired on {exp:dd MMM yyyy}."
                    : $"Licensed to {lic.Customer} ({lic.Edition})"
                      + (exp is null ? "" : $", renews {exp:dd MMM yyyy}"),
            };
        }
        catch
        {
            // Every failure gives the same message, so the operator is not told which part was
            // wrong.
            return new LicenseInfo { State = LicenseState.Invalid, Message = "This licence key is not valid." };
        }
    }

    /// <summary>
    /// Makes a <b>Lite</b> (free) registration key tied to one PC and e-mail.
    /// It is signed with the Lite key pair, so it never unlocks Pro.
    /// </summary>
    public static string CreateLiteKey(string privateKeyPkcs8Base64, string email, string business, string machine, DateTime issued)
    {
        // The payload is lower-cased e-mail|business|normalised PC code|issue date. The issue date
        // is written, but CheckLite does not read it.
        string payload = email.Replace("|", "/").Trim().ToLowerInvariant() + "|"
            + (business ?? "").Replace("|", "/").Trim() + "|"
            + MachineCode.Normalise(machine) + "|"
            + issued.ToString("yyyy-MM-dd");
        using var rsa = RSA.Create();
        rsa.ImportPkcs8PrivateKey(Convert.FromBase64String(privateKeyPkcs8Base64), out _);
        var bytes = Encoding.UTF8.GetBytes(payload);
        var sig = rsa.SignData(bytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Same layout as a Pro key, behind the Lite prefix.
        return LitePrefix + Encode(bytes) + "." + Encode(sig);
    }

    /// <summary>
    /// Checks a Lite (<see cref="LitePrefix"/>) registration key. Returns an
    /// <see cref="LicenseState.Invalid"/> result if <paramref name="key"/> is no
    /// valid Lite key or is for another PC.
    /// </summary>
    public static LicenseInfo? CheckLite(string key, string? machine)
    {
        // Each failure, a bad signature included, is thrown and caught, so callers get an Invalid
        // result rather than an exception.
        try
        {
            // A null key is read as empty, which fails the prefix check.
            key = (key ?? "").Trim();
            if (!key.StartsWith(LitePrefix)) throw new FormatException();
            var parts = key[LitePrefix.Length..].Split('.');
            var payload = Decode(parts[0]);
            var sig = Decode(parts[1]);
            using var rsa = RSA.Create();
            // Only the Lite public key is used, so a Lite key signed with any other key fails
            // here.
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(LitePublicKey), out _);
            if (!rsa.VerifyData(payload, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                throw new FormatException();
            var f = Encoding.UTF8.GetString(payload).Split('|');
            // Both codes are normalised, so "abcd efgh ijkl" on file matches "ABCD-EFGH-1JK1"
            // given here. A null machine skips the check.
            if (machine is not null && !MachineCode.Same(f[2], machine))
                return new LicenseInfo
                {
                    State = LicenseState.Invalid, Email = f[0], Machine = f[2],
                    Message = "This registration is for another PC. Register this PC (it is free).",
                };
            // The message shows the business name when there is one, otherwise the e-mail.
            return new LicenseInfo
            {
                State = LicenseState.Lite, Email = f[0], Customer = f[1], Machine = f[2], Edition = "Lite",
                Message = "Lite (free) · registered to " + (f[1].Length > 0 ? f[1] : f[0]),
            };
        }
        catch
        {
            // Any failure, including a wrong prefix or a bad signature, gives this one message.
            return new LicenseInfo { State = LicenseState.Invalid, Message = "This registration key is not valid." };
        }
    }
}
