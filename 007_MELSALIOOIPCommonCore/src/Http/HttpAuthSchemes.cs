namespace MELSALIO.OIP.Common.Core.Http
{
    /// <summary>
    /// Defines the constants for the HTTP authentication schemes.
    /// </summary>
    public class HttpAuthSchemes
    {
        #region Public Constants

        /// <summary>
        /// The constant of "bearer" scheme.
        /// </summary>
        public const string Bearer = "bearer";

        /// <summary>
        /// The constant of "basic" scheme.
        /// </summary>
        public const string Basic = "basic";

        /// <summary>
        /// The constant of "digest" scheme.
        /// </summary>
        public const string Digest = "digest";

        #endregion
    }
}
