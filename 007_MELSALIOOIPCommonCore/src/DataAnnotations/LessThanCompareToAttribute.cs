/*
 * Validation attribute that passes only when the decorated property's value compares strictly
 * below another named property on the same object.
 */
using System;
using MELSALIO.OIP.Common.Core.Resources;

namespace MELSALIO.OIP.Common.Core.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class LessThanCompareToAttribute : CompareToAttribute
    {
        public LessThanCompareToAttribute(string otherProperty)
            : base(otherProperty)
        {
        }

        public override string FormatErrorMessage(string name)
        {
            return string.Format(Strings.PropertyNotLessThanFormat, name, OtherProperty);
        }

        protected override bool IsCompareToResultValid(int compareToResult)
        {
            // Equal values fail: 3 against 5 gives a negative result and passes, while 5 against 5
            // gives zero and fails.
            return compareToResult < 0;
        }
    }
}
