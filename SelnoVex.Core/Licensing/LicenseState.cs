/*
 * License states with fixed integer values, so stored numbers keep their meaning.
 */
namespace SelnoVex.Core.Licensing;

public enum LicenseState
{
    Trial = 0,
    Licensed = 1,
    TrialExpired = 2,
    Invalid = 3,
    LicenseExpired = 4,
    Lite = 5,
    Unregistered = 6,
}
