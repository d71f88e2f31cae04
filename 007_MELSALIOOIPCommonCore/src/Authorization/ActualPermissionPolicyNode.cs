/*
 * Pairs a permission policy node with a resource URI path string.
 */
namespace MELSALIO.OIP.Common.Core.Authorization
{
    public class ActualPermissionPolicyNode
    {
        public PermissionPolicyNode PermissionNode { get; set; }

        public string ResourceUriPath { get; set; }
    }
}
