using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MELSALIO.OIP.Common.Core.Validation;

namespace MELSALIO.OIP.Common.Core
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Does nothing for null or non-disposable objects.
        /// </summary>
        public static void Dispose(this object obj)
        {
            if (obj is IDisposable)
            {
                ((IDisposable)obj).Dispose();
            }
        }

        /// <summary>
        /// Copies attribute values from the source instance to the destination instance for each attribute in the given set of changed attributes.
        /// </summary>
        /// <typeparam name="T">
        /// The derived type of object. We cannot use JSON.Net to refresh instance as this will cause reference lose for each object.
        /// Instead, we do it in a safety way.
        /// </typeparam>
        /// <param name="source">The source instance.</param>
        /// <param name="destination">The destination instance.</param>
        /// <param name="changedProperties">The set of changed properties.</param>
        public static void CopyTo<T>(this T source, T destination, IEnumerable<string> changedProperties) where T : class
        {
            Argument.Required(() => source, source);
            Argument.Required(() => destination, destination);
            Argument.Required(() => changedProperties, changedProperties);

            var requiredType = typeof(T);

            // Properties are copied in the order given; a repeated name is copied again with the
            // same value.
            foreach (var property in changedProperties)
            {
                // Names must match a public property declared on T, case-sensitive. Properties
                // that exist only on a derived runtime type are not found; they and unknown names
                // are skipped.
                var propertyInfo = requiredType.GetProperty(property);
                if (propertyInfo == null)
                    continue;

                var value = propertyInfo.GetValue(source);
                propertyInfo.SetValue(destination, value);
            }
        }

        public static string ToPropertyString(this object self, params KeyValuePair<string, string>[] attributes)
        {
            Argument.Required(() => self, self);

            // Sorting by name makes the output independent of reflection order.
            var props = self.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .OrderBy(property => property.Name).Select(property => new
                {
                    Name = property.Name,
                    OrigType = property.PropertyType,
                    Value = property.GetValue(self, null)
                });

            var str = new System.Text.StringBuilder();
            foreach (var col in props)
            {
                // Strings are IEnumerable of chars, so they are excluded here and print whole.
                var collection = col.Value as System.Collections.IEnumerable;
                if (collection != null && !(collection is string))
                {
                    str.Append(col.Name).Append('=').Append('{');
                    var items = new System.Text.StringBuilder();
                    foreach (var item in collection)
                        items.Append(item).Append(",");
                    // Trim also strips commas at the start or end of the joined item text.
                    str.Append(items.ToString().Trim(new char[] { ',' }));
                    str.Append('}').Append(';');
                }
                else
                    str.Append(col.Name).Append('=').Append(col.Value).Append(';');
            }

            // Extra pairs follow the sorted properties in the order given.
            if (attributes != null)
            {
                foreach (var attribute in attributes)
                    str.Append(attribute.Key).Append('=').Append(attribute.Value).Append(';');
            }

            // Only the final ';' is dropped, giving output like "Id=5;Tags={a,b};k=v". A null
            // value prints as "Name=".
            return str.ToString().TrimEnd(new char[] { ';' });
        }
    }
}
