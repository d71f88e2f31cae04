/*
 * Implements IDateTimeProvider by reading the system clock for local and UTC time each time a
 * property is read.
 */
using System;

namespace MELSALIO.OIP.Common.Core.DateTime
{
    public class DefaultDateTimeProvider : IDateTimeProvider
    {
        public System.DateTime Now
        {
            get { return System.DateTime.Now; }
        }

        public System.DateTime UtcNow
        {
            get { return System.DateTime.UtcNow; }
        }
    }
}
