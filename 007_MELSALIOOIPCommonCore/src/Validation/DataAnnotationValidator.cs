using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;

namespace MELSALIO.OIP.Common.Core.Validation
{
    /// <summary>
    /// Applies every data annotation rule on the instance, not only the Required ones, because
    /// validateAllProperties is passed as true.
    /// </summary>
    public class DataAnnotationValidator : IValidator
    {
        /// <summary>
        /// Checks if instance satisfies the constraints exposed via data annotations.
        /// </summary>
        /// <param name="instance">Instance of the object to validate.</param>
        /// <param name="errors">Collection of errors. Each error will be enriched with a new message. If the validation fails false will be returned.</param>
        /// <returns>true if the instance is valid; false if the instance is invalid.</returns>
        /// <exception cref="System.ArgumentNullException">If <paramref name="instance"/> or <paramref name="errors"/> is null.</exception>
      public bool TryValidate(object instance, ICollection<string> errors)
        {
            Argument.Required(instance, "instance");
            Argument.Required(errors, "errors");
            var context = new ValidationContext(instance);
            var validationResults = new List<ValidationResult>();

            // On success, errors is left untouched and true is returned.
            if (Validator.TryValidateObject(instance, context, validationResults, true))
            {
                return true;
            }

            // Messages are appended to the caller's collection without clearing it first, so
            // errors from earlier calls remain.
            foreach (var validationResult in validationResults)
            {
                errors.Add(validationResult.ErrorMessage);
            }
            return false;
        }
    }
}
