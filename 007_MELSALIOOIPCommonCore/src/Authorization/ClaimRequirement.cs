/*
 * Decides whether one claim value meets a requirement: the two wildcard values are checked first,
 * then an optional regular expression, then case-insensitive equality.
 */
using System.Text.RegularExpressions;

namespace MELSALIO.OIP.Common.Core.Authorization
{
    public class ClaimRequirement
    {
        public string Type { get; set; }

        public string Value { get; set; }

        public string ValuePattern { get; set; }

        public bool IsSatisfied(string value)
        {
            if (Value == "*")
            {
                return true;
            }

            if (Value == "?")
            {
                return false;
            }

            // When a pattern is set it replaces the plain Value comparison entirely.
            if (ValuePattern != null)
            {
                return Regex.IsMatch(value, ValuePattern);
            }

            return string.Equals(Value, value, System.StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
