namespace MELSALIO.OIP.Common.Core.Http
{
    /// <summary>
    /// Defines the constants for the HTTP headers.
    /// </summary>
    public class HttpHeaders
    {
        #region Public Constants

        /// <summary>
        /// The constant of the TZ header.
        /// </summary>
        public const string Timezone = "X-MELSALIO-Timezone";

        /// <summary>
        /// The constant of the version header.
        /// </summary>
        public const string Version = "X-MELSALIO-Version";

        /// <summary>
        /// The constant header sent from client to provide authentication credentials to the server.
        /// </summary>
        public const string Authrization = "Authorization";

        /// <summary>
        /// The constant header sent from server to indicate what authorization mechanisms are available for each WWW-Authenticate.
        /// </summary>
        public const string Authenticate = "WWW-Authenticate";

        #endregion
    }
}
