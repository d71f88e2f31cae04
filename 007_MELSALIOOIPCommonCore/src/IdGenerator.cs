/*
 * Creates random GUIDs as identifiers and treats any value other than Guid.Empty as valid.
 * Generate asserts this in debug builds.
 */
using System;
using System.Diagnostics;

namespace MELSALIO.OIP.Common.Core
{
    public static class IdGenerator
    {
        public static Guid Generate()
        {
            Guid id = Guid.NewGuid();

            Debug.Assert(IsValid(id));

            return id;
        }

        public static bool IsValid(Guid id)
        {
            return id != Guid.Empty;
        }
    }
}
