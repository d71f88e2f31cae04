/*
 * Holds claim requirements that must all hold for a principal, and scores a group by how many
 * requirements name a concrete value rather than a wildcard.
 */
using System.Linq;
using System.Security.Claims;

namespace MELSALIO.OIP.Common.Core.Authorization
{
    public class ClaimsGroup
    {
        public ClaimRequirement[] ClaimRequirements { get; set; }

        public int Score
        {
            // Example: requirement values "admin", "*" and "?" give a score of 1.
            get { return ClaimRequirements.Count(cr => cr.Value != "*" && cr.Value != "?"); }
        }

        public virtual bool Execute(ClaimsPrincipal currentPrincipal)
        {
            if (currentPrincipal == null || !currentPrincipal.Claims.Any())
            {
                return false;
            }

            // Each requirement needs at least one claim of the same type, ignoring case, whose
            // value satisfies it; an empty requirement array passes for any principal with claims.
            return ClaimRequirements.All(requirement => 
                currentPrincipal.Claims.ToList().Exists(
                c => string.Equals(c.Type, requirement.Type, System.StringComparison.CurrentCultureIgnoreCase)
                && requirement.IsSatisfied(c.Value)));
        }
    }
}
