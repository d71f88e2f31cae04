/*
 * Reads a member name from a lambda whose body is a member access. For example, () => order.Id
 * gives "Id". Both overloads return null for a null expression or for any other body shape.
 */
using System;
using System.Linq.Expressions;

namespace MELSALIO.OIP.Common.Core.Expression
{
    public static class ExpressionHelpers
    {
        public static string GetName<T>(this Expression<Func<T>> argumentExpression)
        {
            if (argumentExpression == null)
                return null;

            // A value-type member seen through a conversion, such as in Func<object>, is a
            // UnaryExpression, so it also gives null.
            var body = argumentExpression.Body as MemberExpression;
            if (body == null)
                return null;

            return body.Member.Name;
        }

        public static string GetName<T, TV>(Expression<Func<T, TV>> argumentExpression)
        {
            if (argumentExpression == null)
                return null;

            var body = argumentExpression.Body as MemberExpression;
            if (body == null)
                return null;

            return body.Member.Name;
        }
    }
}
