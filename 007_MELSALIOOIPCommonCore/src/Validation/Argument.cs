using System;
using System.Globalization;
using System.Linq.Expressions;
using MELSALIO.OIP.Common.Core.Expression;

namespace MELSALIO.OIP.Common.Core.Validation
{
    /// <summary>
    /// Provides methods to validate the arguments of public methods and constructors throwing an <see cref="ArgumentException"/> in case of non-valid arguments.
    /// </summary>
    public static class Argument
    {
        /// <summary>
        /// Formatted with the invariant culture, so the message text is the same whatever the
        /// current culture.
        /// </summary>
        public const string ArgumentExceptionFormat = "Value is invalid.\r\nParameter name: {0}";

        /// <summary>
        /// Validates if the argument is not null, if not throws an <see cref="ArgumentNullException"/>.
        /// </summary>
        /// <typeparam name="T">Type of the argument.</typeparam>
        /// <param name="argument"> The argument to validate.</param>
        /// <param name="name"> The name of the argument to validate.</param>
        /// <exception cref="ArgumentNullException"> If the <paramref name="argument"/> is null. </exception>
        public static void Required<T>(T argument, string name) where T : class
        {
            if (argument == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// The reported parameter name comes from the expression, so renaming the parameter keeps
        /// the exception message in step.
        /// </summary>
        public static void Required<T>(System.Linq.Expressions.Expression<Func<T>> argumentExpression, T argument) where T : class
        {
            if (argumentExpression == null)
            {
                throw new ArgumentNullException("argumentExpression");
            }

            if (argument == null)
            {
                throw new ArgumentNullException(argumentExpression.GetName());
            }
        }

        /// <summary>
        /// This overload has no class constraint, so value types can be checked too. The validator
        /// receives the argument as given, including null. Any false result becomes an
        /// ArgumentException, not an ArgumentNullException.
        /// </summary>
        public static void Required<T>(System.Linq.Expressions.Expression<Func<T>> argumentExpression, Func<T, bool> validator, T argument)
        {
            if (argumentExpression == null)
            {
                throw new ArgumentNullException("argumentExpression");
            }

            if (validator == null)
            {
                throw new ArgumentNullException("validator");
            }

            if (validator != null)
            {
                if (!validator.Invoke(argument))
                {
                    throw new ArgumentException(String.Format(CultureInfo.InvariantCulture,
                                                              ArgumentExceptionFormat,
                                                              argumentExpression.GetName()));
                }
            }
        }
    }
}
