/*
 * Runs a delegate and rethrows any caught exception of type TCatch as a TThrow, either built from
 * a message or produced by a mapping function. Every overload funnels into one of four cores: sync
 * or async, each with a message or a mapper. Action and Task overloads wrap the work in a function
 * returning a placeholder value. Overloads without TCatch catch every Exception. Exceptions that
 * are not TCatch pass through unchanged.
 */
using System;
using System.Threading.Tasks;
using MELSALIO.OIP.Common.Core.Threading.Tasks;

namespace MELSALIO.OIP.Common.Core.ExceptionHandling
{
    public static partial class ExceptionWrapperHandler
    {
        public static void Invoke<TCatch, TThrow>(Action action, string errorMessage = null)
            where TCatch : Exception where TThrow : Exception
        {
            // The null return value is discarded; it only lets the action reuse the function-based
            // core.
            Invoke<TCatch, TThrow, object>(() =>
            {
                action.Invoke();
                return null;
            }, errorMessage);
        }

        /// <summary>
        /// Catches every exception, so the original type is always replaced by TThrow.
        /// </summary>
        public static void Invoke<TThrow>(Action action, string errorMessage = null)
            where TThrow : Exception
        {
            Invoke<Exception, TThrow>(action, errorMessage);
        }

        public static void Invoke<TCatch, TThrow>(Action action, Func<TCatch, TThrow> exceptionMapFunc)
            where TCatch : Exception where TThrow : Exception
        {
            Invoke<TCatch, TThrow, object>(() =>
            {
                action.Invoke();
                return null;
            }, exceptionMapFunc);
        }

        public static void Invoke<TThrow>(Action action, Func<Exception, TThrow> exceptionMapFunc)
            where TThrow : Exception
        {
            Invoke<Exception, TThrow>(action, exceptionMapFunc);
        }

        public static TResult Invoke<TThrow, TResult>(Func<TResult> func, string errorMessage = null)
            where TThrow : Exception
        {
            return Invoke<Exception, TThrow, TResult>(func, errorMessage);
        }

        public static TResult Invoke<TThrow, TResult>(Func<TResult> func, Func<Exception, TThrow> exceptionMapFunc)
            where TThrow : Exception
        {
            return Invoke<Exception, TThrow, TResult>(func, exceptionMapFunc);
        }

        /// <summary>
        /// Message-based synchronous core. Example: with errorMessage null, an action throwing
        /// FormatException("bad") surfaces as TThrow with message "bad" and the FormatException as
        /// inner exception.
        /// </summary>
        public static TResult Invoke<TCatch, TThrow, TResult>(Func<TResult> func, string errorMessage = null)
            where TCatch : Exception where TThrow : Exception
        {
            try
            {
                return func.Invoke();
            }
            catch (TCatch e)
            {
                // The new exception keeps the caught one as its inner exception, so the original
                // stack trace stays reachable.
                throw CreateException<TThrow>(errorMessage, e);
            }
        }

        public static TResult Invoke<TCatch, TThrow, TResult>(Func<TResult> func, Func<TCatch, TThrow> exceptionMapFunc)
            where TCatch : Exception where TThrow : Exception
        {
            try
            {
                return func.Invoke();
            }
            catch (TCatch e)
            {
                // The mapper decides the thrown exception entirely; its inner exception is
                // whatever the mapper sets.
                throw exceptionMapFunc.Invoke(e);
            }
        }

        public static Task InvokeAsync<TCatch, TThrow>(Func<Task> actionAsync, string errorMessage = null)
            where TCatch : Exception where TThrow : Exception
        {
            return InvokeAsync<TCatch, TThrow, object>(async () =>
            {
                await actionAsync.Invoke().ConfigureAwait(false);
                // The placeholder result is discarded by the returned non-generic Task.
                return TaskResult.Complete;
            }, errorMessage);
        }

        public static Task InvokeAsync<TThrow>(Func<Task> actionAsync, string errorMessage = null)
            where TThrow : Exception
        {
            return InvokeAsync<Exception, TThrow>(actionAsync, errorMessage);
        }

        public static Task InvokeAsync<TCatch, TThrow>(Func<Task> actionAsync, Func<TCatch, TThrow> exceptionMapFunc)
            where TCatch : Exception where TThrow : Exception
        {
            return InvokeAsync<TCatch, TThrow, object>(async () =>
            {
                await actionAsync.Invoke().ConfigureAwait(false);
                return TaskResult.Complete;
            }, exceptionMapFunc);
        }

        public static Task InvokeAsync<TThrow>(Func<Task> actionAsync, Func<Exception, TThrow> exceptionMapFunc)
            where TThrow : Exception
        {
            return InvokeAsync<Exception, TThrow>(actionAsync, exceptionMapFunc);
        }

        /// <summary>
        /// Because the method is async, both an exception thrown synchronously by Invoke and a
        /// faulted task are caught by the same handler and surface through the returned task.
        /// </summary>
        public static async Task<TResult> InvokeAsync<TCatch, TThrow, TResult>(
            Func<Task<TResult>> funcAsync, string errorMessage = null)
            where TCatch : Exception where TThrow : Exception
        {
            try
            {
                // ConfigureAwait(false) resumes without the captured context, since nothing after
                // the await needs it.
                return await funcAsync.Invoke().ConfigureAwait(false);
            }
            catch (TCatch e)
            {
                throw CreateException<TThrow>(errorMessage, e);
            }
        }

        public static Task<TResult> InvokeAsync<TThrow, TResult>(Func<Task<TResult>> funcAsync,
            string errorMessage = null)
            where TThrow : Exception
        {
            return InvokeAsync<Exception, TThrow, TResult>(funcAsync, errorMessage);
        }

        public static async Task<TResult> InvokeAsync<TCatch, TThrow, TResult>(
            Func<Task<TResult>> funcAsync, Func<TCatch, TThrow> exceptionMapFunc)
            where TCatch : Exception where TThrow : Exception
        {
            try
            {
                return await funcAsync.Invoke().ConfigureAwait(false);
            }
            catch (TCatch e)
            {
                throw exceptionMapFunc.Invoke(e);
            }
        }

        public static Task<TResult> InvokeAsync<TThrow, TResult>(Func<Task<TResult>> funcAsync,
            Func<Exception, TThrow> exceptionMapFunc)
            where TThrow : Exception
        {
            return InvokeAsync<Exception, TThrow, TResult>(funcAsync, exceptionMapFunc);
        }

        /// <summary>
        /// TException needs a public constructor taking a string and an Exception; otherwise
        /// Activator.CreateInstance throws instead of producing the wrapped exception.
        /// </summary>
        private static TException CreateException<TException>(string errorMessage, Exception innerException)
        {
            // A null errorMessage falls back to the inner exception's message, so the wrapper
            // never carries an empty message in its place.
            return (TException) Activator.CreateInstance(typeof(TException),
                errorMessage ?? innerException.Message, innerException);
        }
    }
}
