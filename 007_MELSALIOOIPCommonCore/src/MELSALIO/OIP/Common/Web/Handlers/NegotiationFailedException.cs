/*
 * An exception type with only a parameterless constructor, so it takes no message and no inner
 * exception.
 */
using System;

namespace MELSALIO.OIP.Common.Web.Handlers
{
    /// <seealso cref="System.ApplicationException" />
    [Serializable]
    public class NegotiationFailedException : ApplicationException
    {
        public NegotiationFailedException()
        {
        }
    }
}
