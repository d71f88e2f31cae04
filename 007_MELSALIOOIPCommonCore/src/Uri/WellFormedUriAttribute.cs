/*
 * Validates a property or field: only strings pass, and only if they form a well-formed URI of the
 * kind given at construction once URL-decoded and with spaces replaced. Failures report a resource
 * message naming the member.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using MELSALIO.OIP.Common.Core.Resources;

namespace MELSALIO.OIP.Common.Core.Uri
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class WellFormedUriAttribute : ValidationAttribute
    {
        private readonly UriKind kind;

        public WellFormedUriAttribute(UriKind kind)
        {
            this.kind = kind;
        }
        public override bool IsValid(object value)
        {
            // Anything that is not a string, null included, fails validation.
            if (value is string)
            {
                string uriToValidate = PrepareUriForWellFormedCheck(value as string);
                return System.Uri.IsWellFormedUriString(uriToValidate, this.kind);
            }
            return false;
        }

        public override string FormatErrorMessage(string name)
        {
            return string.Format(Strings.InvalidUrlFormat,name);
        }

        private static string PrepareUriForWellFormedCheck(string uri)
        {
             // Decoding comes first, so "%20" or "+" becomes a space that the next line then
             // replaces.
             uri = HttpUtility.UrlDecode(uri);
             uri = uri.Replace(" ",UriConstants.Space);
            return uri;
        }
        
    }
}
