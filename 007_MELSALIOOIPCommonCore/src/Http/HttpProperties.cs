namespace MELSALIO.OIP.Common.Core.Http
{
    /// <summary>
    /// Defines the constants for the HTTP properties.
    /// </summary>
    public class HttpProperties
    {
        #region Public Constants

        /// <summary>
        /// The constant of the time zone property.
        /// </summary>
        public const string Timezone = "SE_SourceTimezone";

        /// <summary>
        /// The constant of the series object.
        /// </summary>
        public const string SeriesObject = "SE_SeriesObject";

        #endregion
    }
}
