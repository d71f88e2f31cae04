using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using MELSALIO.OIP.Common.Core.Validation;

namespace MELSALIO.OIP.Common.Core.Reflection
{
    /// <summary>
    /// Provides a set of static methods for working on <see cref="System.Reflection.PropertyInfo">System.Reflection.PropertyInfo</see>.
    /// </summary>
    public static class PropertyInfoExtensions
    {
        /// <summary>
        /// Determines whether <paramref name="propertyInfo">System.Reflection.PropertyInfo</paramref> carries a
        /// <see cref="System.ComponentModel.DataAnnotations.KeyAttribute">System.ComponentModel.DataAnnotations.KeyAttribute</see>.
        /// </summary>
        /// <param name="propertyInfo">
        /// The instance of <see cref="System.Reflection.PropertyInfo">System.Reflection.PropertyInfo</see>.
        /// </param>
        /// <returns>
        /// <strong>true</strong> if a <see cref="System.ComponentModel.DataAnnotations.KeyAttribute">System.ComponentModel.DataAnnotations.KeyAttribute</see> is found;
        /// otherwise, <strong>false</strong>.
        /// </returns>
        public static bool IsKey(this PropertyInfo propertyInfo)
        {
            Argument.Required(() => propertyInfo, propertyInfo);

            // With inherit true, an overriding property also counts as a key when the base
            // property declares [Key], even if the override does not. KeyAttribute allows only one
            // instance, so at most one can be found.
            return propertyInfo.GetCustomAttribute<KeyAttribute>(true) != null;
        }
    }
}
