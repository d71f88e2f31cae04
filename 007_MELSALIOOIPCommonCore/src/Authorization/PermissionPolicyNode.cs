/*
 * Evaluates one URI and verb rule against a principal. The rule matches when any of its claim
 * groups is satisfied, and the result is either the configured action or its opposite. A principal
 * that is null or has no claims never matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace MELSALIO.OIP.Common.Core.Authorization
{
    public class PermissionPolicyNode
    {
        public string UriPattern { get; set; }

        public string UriPath { get; set; }

        public string Verb { get; set; }

        public ClaimsGroup[] ClaimsGroupsList { get; set; }

        public PermissionAction PolicyAction { get; set; }

        public IEnumerable<ClaimsGroup> GetActiveClaimsGroups(ClaimsPrincipal currentPrincipal)
        {
            if (currentPrincipal == null || !currentPrincipal.Claims.Any())
            {
                // Returning null rather than an empty list marks a principal with no claims.
                return null;
            }

            return ClaimsGroupsList.Where(g => g.Execute(currentPrincipal)).ToList();
        }

        public PermissionAction Result(ClaimsPrincipal currentPrincipal)
        {
            if (this.Execute(currentPrincipal))
            {
                return this.PolicyAction;
            }
            
            // Without a match the action flips: Allow becomes Deny, and any other action becomes
            // Allow.
            return this.PolicyAction == PermissionAction.Allow ? PermissionAction.Deny : PermissionAction.Allow;
        }

        protected virtual bool Execute(ClaimsPrincipal currentPrincipal)
        {
            if (currentPrincipal == null || !currentPrincipal.Claims.Any())
            {
                return false;
            }
             
            return this.ClaimsGroupsList.Any(g => g.Execute(currentPrincipal));
        }
    }
}
