/*
 * Outcome of a permission decision; Deny is zero, the enum's default value.
 */
namespace MELSALIO.OIP.Common.Core.Authorization
{
    public enum PermissionAction
    {
        Deny,
        Allow
    }
}
