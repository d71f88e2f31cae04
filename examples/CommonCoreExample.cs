/*
 * Shows five core library helpers in one console run: a permission policy checked against two
 * claims principals, Accept-Encoding negotiation against a list of supported encodings, argument
 * checking that names the failing argument, exception wrapping, and removal of OData key segments
 * from a path. The steps do not depend on each other and each prints one line. Each try block
 * catches only the exception type its helper is expected to throw, so any other exception ends the
 * run.
 */
using System;
using System.Net.Http;
using System.Security.Claims;
using MELSALIO.OIP.Common.Core.Authorization;
using MELSALIO.OIP.Common.Core.ExceptionHandling;
using MELSALIO.OIP.Common.Core.Http;
using MELSALIO.OIP.Common.Core.Text;
using MELSALIO.OIP.Common.Core.Validation;

namespace Examples
{
    public static class CommonCoreExample
    {
        public static void Run(string[] args)
        {
            var node = new PermissionPolicyNode
            {
                PolicyAction = PermissionAction.Allow,
                ClaimsGroupsList = new[] { new ClaimsGroup { ClaimRequirements = new[] { new ClaimRequirement { Type = "role", Value = "admin" } } } }
            };
            // The claim value "Admin" differs in case from the requirement's "admin". The tests
            // show group matching ignores case, so this principal satisfies the group and the
            // guest does not.
            var admin = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("role", "Admin") }));
            var guest = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("role", "guest") }));
            Console.WriteLine($"Policy for role=admin: admin gets {node.Result(admin)}, guest gets {node.Result(guest)}");

            var accept = new HttpRequestMessage().Headers.AcceptEncoding;
            // With q=0, br is explicitly refused. Deflate has the highest quality but is not among
            // the supported encodings, so of br and gzip only gzip (q=0.5) can be picked.
            accept.ParseAdd("gzip;q=0.5, deflate, br;q=0");
            Console.WriteLine("Accept-Encoding '" + accept + "' against br, gzip: best is " + accept.FindBestMatchFromSupported(new[] { "br", "gzip" }));

            try
            {
                string name = null;
                // The expression lets Required read the variable's name, so the exception's
                // ParamName is "name" without passing it as a string.
                Argument.Required(() => name, name);
            }
            catch (ArgumentNullException e)
            {
                Console.WriteLine("Argument.Required names the argument: " + e.ParamName);
            }

            try
            {
                // A TimeoutException is not of the target type, so the handler wraps it. The
                // caught exception carries the given message and has the TimeoutException as its
                // InnerException.
                ExceptionWrapperHandler.Invoke<InvalidOperationException>(() => { throw new TimeoutException("too slow"); }, "wrapped");
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine($"ExceptionWrapperHandler: {e.GetType().Name} '{e.Message}' around {e.InnerException.GetType().Name}");
            }

            // Each parenthesised key after a segment name is removed, so this prints Orders/Items,
            // as the tests expect.
            Console.WriteLine("RemoveODataParameter: Orders(1)/Items(2) -> " + "Orders(1)/Items(2)".RemoveODataParameter());
        }
    }
}
