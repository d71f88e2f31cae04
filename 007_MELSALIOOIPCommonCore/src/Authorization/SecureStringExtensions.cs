/*
 * Converts between plain strings and SecureString instances, validating the argument before any
 * conversion.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Diagnostics.CodeAnalysis;
using MELSALIO.OIP.Common.Core.Validation;

namespace MELSALIO.OIP.Common.Core.Authorization
{
    public static class SecureStringExtensions
    {
        public static string ToUnsecureString(this SecureString secure)
        {
            Argument.Required(() => secure, secure);

            var ptr = IntPtr.Zero;
            // The unmanaged copy is zeroed and freed in finally, so the plain text does not stay
            // in native memory even if reading it throws.
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        [SuppressMessage(
            "Microsoft.Reliability",
            "CA2000:Dispose objects before losing scope",
            Justification = "Object is return value.")]
        public static SecureString ToSecureString(this string unsecure)
        {
            Argument.Required(() => unsecure, unsecure);

            // The caller owns the returned SecureString and must dispose it; it is built one
            // character at a time and left writable.
            var secure = new SecureString();
            foreach (char c in unsecure)
            {
                secure.AppendChar(c);
            }
            return secure;
        }
    }
}
