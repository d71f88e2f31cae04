/*
 * Validates that a property holds a string naming a zone known to TimeZoneSource's current
 * provider, formatting errors with the property name; null and non-string values fail.
 */
using System.ComponentModel.DataAnnotations;
using MELSALIO.DSP.Common.Core.NodaTime.Resources;

namespace MELSALIO.DSP.Common.Core.NodaTime.DataAnnotations
{

    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
    public class TimeZoneAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return value is string && TimeZoneSource.HasTimeZone(value as string);
        }

        public override string FormatErrorMessage(string name)
        {
            return string.Format(Strings.InvalidZoneNameFormat, name);
        }
    }
}
