/*
 * Builds a delegate that creates a new instance of a runtime type through its parameterless
 * constructor, typed as the base class TBase.
 */
using System;
using MELSALIO.OIP.Common.Core.Validation;

namespace MELSALIO.OIP.Common.Core.Activation
{
    using System.Linq.Expressions;

    public static class TypeActivator
    {
        public static Func<TBase> Create<TBase>(Type instanceType) where TBase : class
        {
            Argument.Required(() => instanceType, instanceType);

            var newExpr = Expression.New(instanceType);
            var lambda = Expression.Lambda<Func<TBase>>(newExpr);
            // Compiling is costly, so callers can cache the returned delegate and call it many
            // times.
            return lambda.Compile();
        }
    }
}
