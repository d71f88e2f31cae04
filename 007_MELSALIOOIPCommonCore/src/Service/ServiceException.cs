/*
 * An application exception with the usual message and inner-exception constructors. The protected
 * SerializationInfo constructor lets this Serializable type be rebuilt by runtime serialization.
 */
using System;
using System.Runtime.Serialization;

namespace MELSALIO.OIP.Common.Core.Service
{
    [Serializable]
    public class ServiceException : ApplicationException
    {
        public ServiceException()
            : base()
        {
        }

        public ServiceException(String message)
            : base(message)
        {
        }

        public ServiceException(String message, Exception inner)
            : base(message, inner)
        {
        }

        protected ServiceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
