/*
 * Holds one policy's identity, timestamps, issuer, tenant and storage fields together with the
 * permission nodes it applies.
 */
using System;

namespace MELSALIO.OIP.Common.Core.Authorization
{
    public class PermissionsPolicy
    {
        public Guid Id { get; set; }

        public System.DateTime CreationDate { get; set; }

        public System.DateTime ModifiedDate { get; set; }

        public string Issuer { get; set; }

        public string Tenant { get; set; }

        public string Storage { get; set; }

        public PermissionPolicyNode[] Permissions { get; set; }
    }
}
