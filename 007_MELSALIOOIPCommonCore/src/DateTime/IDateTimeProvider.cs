/*
 * Supplies the current local and UTC time through an injectable interface.
 */
using System;

namespace MELSALIO.OIP.Common.Core.DateTime
{
    public interface IDateTimeProvider
    {
        System.DateTime Now { get; }
        System.DateTime UtcNow { get; }
    }
}
