/*
 * Holds two public keys as text constants, one in a class named for the Lite edition and one
 * general. Both classes are internal, so only code in this assembly can refer to them. Being
 * const, each value is copied at build time into every place that uses it.
 */
namespace SelnoVex.Core.Licensing;

internal static class LitePublicKeyValue
{
    public const string Key = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAvO+TlgvQv5tUv9gTO4+8PnfvMQ+4OMUtMIKZKvi4iuKMjfjiQ9IGWqdyqefO4Wnhg/6sg4wET2QgT7DHxazcSPrG5aij1S+uUzIOxhsnRzUT9eBPM2VagZJ976KYMXdRmttiLN9apkON3B1Wa8Ev0KwJzhxrCs9NmFXdNvqa8q5QmSBDH2ENV7ipHbbn+8s9K6pWvwlkOl/dcqCRtTfdVmMWSW2SshQfmogVd6rj3ZkUB+ErJxtdBSmDLJEsoUAARNciicjdjIGrk0XcKfjK3ux37BGOpiVaw5aQpN/KuAuGz6WxH003N3UjnI58xhskkJ7TKbsaim0QqDW86AyHTQIDAQAB";
}

internal static class PublicKeyValue
{
    public const string Key = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA5G9jxhG3/bg8bqygJD6Xit2rj9Aqr5pRgF5dLiyOI6zZGEEszIIr3p6+/934dv3ydl5XbJE1bKVYFJ17PS0TlD9+bQpJI7XG+y/0YHIHq2NQs9wrxRPxQFxRecPLbu0d737dcY5A3xBhtMXDz57G0mKdwIgycQh+CI2+AJKSuuMhvB8rwtng6LlwMXNd5CYxbEPwTZtlUtmkIMvg7TJDFmYD/+QMWxR0NvGH2EC46blEbwi1XdAQa4LqpLJpobDG35FXCu1t65TZWyRipXNtgFGjb6n5aI5WlRPBTbjJmFeGdK10O4SIp/8lROucTV2JV2Su3MEFVP+L3WAOiZv65QIDAQAB";
}
