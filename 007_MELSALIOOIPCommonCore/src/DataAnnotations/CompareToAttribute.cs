using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using MELSALIO.OIP.Common.Core.Resources;
using MELSALIO.OIP.Common.Core.Validation;

namespace MELSALIO.OIP.Common.Core.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public abstract class CompareToAttribute : ValidationAttribute
    {
        /// <summary>
        /// Holds the name of the sibling property that this value is compared with.
        /// </summary>
        private readonly string otherProperty;

        /// <summary>
        /// Receives the sign of value.CompareTo(other): negative, zero or positive.
        /// </summary>
        protected abstract bool IsCompareToResultValid(int compareToResult);

        protected CompareToAttribute(string otherProperty)
        {
            Argument.Required(() => otherProperty, otherProperty);
            this.otherProperty = otherProperty;
        }

        public override bool RequiresValidationContext => true;

        protected string OtherProperty => otherProperty;

        /// <summary>
        /// A null value throws rather than being treated as valid. A missing or non-comparable
        /// property is a setup error, so it throws instead of returning a validation failure.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            Argument.Required(value, "value");

            // First we need to check that this value is valid.
            // * If value is not IComparable, that's an error
            if (!(value is IComparable comparableValue))
            {
                throw new InvalidOperationException(
                    string.Format(Strings.PropertyNotComparableFormat, validationContext.DisplayName));
            }

            // * If other property doesn't exist, that is also an error
            PropertyInfo otherPropertyInfo = validationContext.ObjectType.GetProperty(otherProperty);
            if (otherPropertyInfo == null)
            {
                throw new InvalidOperationException(
                    string.Format(Strings.PropertyNotFoundFormat, otherProperty));
            }

            // Grab the value of the other property and compare to it
            object otherValue = otherPropertyInfo.GetValue(validationContext.ObjectInstance, null);
            // The other value is passed as object, so a different runtime type, for example int
            // against long, makes CompareTo throw ArgumentException.
            int compareToResult = comparableValue.CompareTo(otherValue);
            if (!IsCompareToResultValid(compareToResult))
            {
                return new ValidationResult(FormatErrorMessage(validationContext.DisplayName));
            }

            return ValidationResult.Success; //valid
        }
    }
}
