using System.Linq;
using System.Net.Http.Headers;
using System.Collections.Generic;

namespace MELSALIO.OIP.Common.Core.Http
{
    /// <summary>
    /// Provides a set of static methods for working on <see cref="HttpHeaderValueCollection{StringWithQualityHeaderValue}"/>.
    /// </summary>
    /// <remarks>
    /// For more details of <see cref="HttpHeaderValueCollection{StringWithQualityHeaderValue}">HttpHeaderValueCollection&lt;StringWithQualityHeaderValue&gt;</see>,
    /// please refer to <see cref="HttpHeaderValueCollection{StringWithQualityHeaderValue}">HttpHeaderValueCollection&lt;StringWithQualityHeaderValue&gt;</see>.
    /// </remarks>
    public static partial class StringWithQualityHeaderValueExtensions
    {
        /// <summary>
        /// Finds the best match from <paramref name="supported">a set of supported values</paramref>.
        /// </summary>
        /// <param name="preferred">An instance of <see cref="HttpHeaderValueCollection{StringValueCollection}"/>.</param>
        /// <param name="supported">The set of supported values.</param>
        /// <returns>
        /// The best match, <see langword="null" /> if there is no match.
        /// </returns>
        public static StringWithQualityHeaderValue FindBestMatchFromSupported(
            this HttpHeaderValueCollection<StringWithQualityHeaderValue> preferred,
            IEnumerable<string> supported)
        {
            // 2) Sort the preferences based on the quality factor.
            // 3) Exclude the preferences with a quality factor of 0, if any.
            // 4) Compare the preferences with the supported values <i>in the requested order</i>, and find
            // the first match, if any.
            return preferred
                .OrderByDescending(e => e.GetQuality())
                .Where(e => e.IsAcceptable())
                .FirstOrDefault(e => e.IsIn(supported));
        }

        /// <summary>
        /// Check if the <paramref name="headers"/> contains the given <paramref name="headerValue">header</paramref> value,
        /// using a case insensitive comparison.
        /// </summary>
        /// <param name="headers">An instance of <see cref="HttpHeaderValueCollection{StringValueCollection}"/>.</param>
        /// <param name="headerValue">The given header value.</param>
        /// <returns>
        /// Returns <b>true</b> if <see langword="the given header" /> exists in the <paramref name="headers"/>; otherwise, <see langword="false" />.
        /// </returns>
        public static bool Contains(
            this HttpHeaderValueCollection<StringWithQualityHeaderValue> headers,
            string headerValue)
        {
            // Quality is ignored here, so an entry sent as "gzip;q=0" still counts as contained.
            // Use the two checks below to tell acceptance from refusal. An empty collection gives
            // false.
            return headers.Any(h => h.IsEqual(headerValue));
        }

        /// <summary>
        /// Check if the <paramref name="headers"/> explicitly has the given <paramref name="headerValue">header</paramref> value
        /// and the corresponding <see langword="Quality"/> is greater than 0.
        /// </summary>
        /// <param name="headers">An instance of <see cref="HttpHeaderValueCollection{StringValueCollection}"/>.</param>
        /// <param name="headerValue">The given header value.</param>
        /// <returns>
        /// Returns <b>true</b> if <see langword="the given header" /> exists in the <paramref name="headers"/> explicitly and
        /// the corresponding <see langword="Quality"/> is greater than 0;
        /// otherwise, <see langword="false" />.
        /// </returns>
        public static bool IsExplicitlyAcceptable(
            this HttpHeaderValueCollection<StringWithQualityHeaderValue> headers,
            string headerValue)
        {
            // Values are matched literally, so "*" never matches "gzip". If a value appears twice,
            // as in "gzip;q=0, gzip", any acceptable entry makes this true.
            return headers.Any(h => h.IsEqual(headerValue) && h.IsAcceptable());
        }

        /// <summary>
        /// Check if the <paramref name="headers"/> explicitly has the given <paramref name="headerValue">header</paramref> value
        /// and the corresponding <see langword="Quality"/> is equal to 0.
        /// </summary>
        /// <param name="headers">An instance of <see cref="HttpHeaderValueCollection{StringValueCollection}"/>.</param>
        /// <param name="headerValue">The given header value.</param>
        /// <returns>
        /// Returns <b>true</b> if <see langword="the given header" /> exists in the <paramref name="headers"/> explicitly and
        /// the corresponding <see langword="Quality"/> is equal to 0;
        /// otherwise, <see langword="false" />.
        /// </returns>
        public static bool IsExplicitlyNotAcceptable(
            this HttpHeaderValueCollection<StringWithQualityHeaderValue> headers,
            string headerValue)
        {
            // For duplicated values this and the acceptable check can both be true at once.
            // Callers that test both must decide which one wins.
            return headers.Any(h => h.IsEqual(headerValue) && !h.IsAcceptable());
        }
    }
}
