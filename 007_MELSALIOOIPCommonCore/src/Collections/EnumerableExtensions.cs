using System.Collections;
using System.Text;
using MELSALIO.OIP.Common.Core.Validation;

namespace MELSALIO.OIP.Common.Core.Collections
{
    /// <summary>
    /// Collection extensions methods.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Created a string represent of the collection's properties.
        /// </summary>
        /// <param name="self">The collection.</param>
        /// <returns>String representation of the collection.</returns>
        public static string ToPropertyString(this IEnumerable self)
        {
            Argument.Required(() => self, self);

            var builder = new StringBuilder();

            foreach (object value in self)
            {
                // Each element is written on its own line; a null element reaches ToPropertyString
                // as null.
                builder.AppendLine(value.ToPropertyString());
            }

            return builder.ToString();
        }
    }
}
