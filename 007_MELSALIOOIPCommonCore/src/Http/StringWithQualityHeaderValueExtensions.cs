using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;

namespace MELSALIO.OIP.Common.Core.Http
{
    /// <summary>
    /// Provides a set of static methods for working on <see cref="StringWithQualityHeaderValue">StringWithQualityHeaderValue</see>.
    /// </summary>
    /// <remarks>
    /// For more details on <see cref="StringWithQualityHeaderValue">StringWithQualityHeaderValue</see>, please.
    /// <seealso cref="StringWithQualityHeaderValue">StringWithQualityHeaderValue</seealso>.
    /// </remarks>
    public static partial class StringWithQualityHeaderValueExtensions
    {
        /// <summary>
        /// Gets a value indicating whether the <paramref name="header">HTTP header</paramref> is equal to the value given, using a case insensitive comparison.
        /// </summary>
        /// <param name="header">
        /// An instance of <see cref="StringWithQualityHeaderValue"/> representing the HTTP header.
        /// </param>
        /// <param name="value">
        /// The value to be compared with the value of <paramref name="header"/>.
        /// </param>
        /// <returns>
        /// Returns <b>True</b> if the value of <strong>header</strong> is equal to <paramref name="value"/>, using a case insensitive comparison;
        /// otherwise,<b>False</b>.
        /// </returns>
        public static bool IsEqual(this StringWithQualityHeaderValue header, string value)
        {
            // Ordinal ignore-case match, so "GZIP" equals "gzip" in any culture; parameters such
            // as q are not compared.
            return header.Value.Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        /** Quality **/

        /// <summary>
        /// Gets a value indicating whether the <paramref name="header">HTTP header</paramref> has no <strong>Quality</strong> value or one that is greater than zero.
        /// </summary>
        /// <param name="header">
        /// An instance of <see cref="StringWithQualityHeaderValue"/> representing the HTTP header.
        /// </param>
        /// <returns>
        /// Returns <b>True</b> if <paramref name="header"/> has a null <strong>Quality</strong> or one greater than zero;
        /// otherwise,<b>False</b>.
        /// </returns>
        public static bool IsAcceptable(this StringWithQualityHeaderValue header)
        {
            // A missing q counts as acceptable; only an explicit q=0 marks the value as refused by
            // the client.
            return header.Quality == null || header.Quality.Value > 0;
        }

        /// <summary>
        /// Gets the <strong>Quality</strong> value of the <paramref name="header">HTTP header</paramref>.
        /// </summary>
        /// <param name="header">
        /// An instance of <see cref="StringWithQualityHeaderValue"/> representing the HTTP header.
        /// </param>
        /// <returns>
        /// the value of <strong>quality</strong> if it has, or 1.0 by default.
        /// </returns>
        public static double GetQuality(this StringWithQualityHeaderValue header)
        {
            // A missing q ranks as 1.0, so for "gzip, deflate;q=0.5" the qualities are 1.0 and 0.5
            // and gzip sorts first.
            return header.Quality ?? 1.0;
        }

        /// <summary>
        /// Gets a value indicating whether the <paramref name="header">HTTP header</paramref> is in the given iteration, using a case insensitive comparison.
        /// </summary>
        /// <remarks>
        /// The behavior of comparison using <see cref="System.StringComparer.OrdinalIgnoreCase">StringComparer.OrdinalIgnoreCase</see>. If you need more details, please refer to
        /// <see cref="System.StringComparer.OrdinalIgnoreCase">StringComparer.OrdinalIgnoreCase Property</see>.
        /// </remarks>
        /// <param name="header">
        /// An instance of <see cref="StringWithQualityHeaderValue"/> representing the HTTP header.
        /// </param>
        /// <param name="list">
        /// The given <see cref="System.Collections.Generic.IEnumerable{T}">System.Collections.Generic.IEnumerable&lt;T&gt;</see>.
        /// </param>
        /// <returns>
        /// Returns <b>True</b> if <paramref name="header"/> is in <paramref name="list"/>, using a case insensitive comparison.
        /// </returns>
        public static bool IsIn(this StringWithQualityHeaderValue header, IEnumerable<string> list)
        {
            // An empty list always gives false; a null list throws from LINQ's Contains. The
            // comparison is ordinal and ignores case, so "Gzip" is found in ["gzip"].
            return list.Contains(header.Value, StringComparer.OrdinalIgnoreCase);
        }
    }
}
