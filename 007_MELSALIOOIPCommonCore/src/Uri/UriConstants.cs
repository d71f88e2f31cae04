using System;
using System.Web;

namespace MELSALIO.OIP.Common.Core.Uri
{
    /// <summary>
    /// Holds common URI constants.
    /// </summary>
    public static class UriConstants
    {
        /// <summary>
        /// URI-encoded space characters.
        /// </summary>
        public static readonly string Space = HttpUtility.UrlEncode(" ");
    }
}
