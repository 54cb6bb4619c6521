/*
 * Access roles, with explicit values fixing each role's integer.
 */
namespace SelnoVex.Core.Data;

public enum UserRole
{
    Admin = 0,
    Staff = 1,
}
