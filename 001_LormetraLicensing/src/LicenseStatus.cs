/*
 * License states, with Unknown as the zero default value.
 */
namespace Lormetra.Licensing;

public enum LicenseStatus
{
    Unknown = 0,
    Trial = 1,
    Active = 2,
    Expired = 3,
    NotActivated = 4,
    Revoked = 5,
}
