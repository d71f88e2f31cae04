using System.Collections.Generic;

namespace MELSALIO.OIP.Common.Core.Validation
{
    /// <summary>
    /// Provides methods to validate instances of objects. 
    /// </summary>
    public interface IValidator
    {
        /// <summary>
        /// Checks if instance satisfies the constraints exposed by the validator.
        /// </summary>
        /// <param name="instance">Instance of the object to validate.</param>
        /// <param name="errors">Collection of errors, Each error will enriched with a new message. If the validation fails false will be returned.</param>
        /// <returns>true if the instance is valid; false if the instance is invalid</returns>
        bool TryValidate(object instance, ICollection<string> errors);
    }
}
