/*
 * xUnit tests that fix the behaviour of the core library's helpers. They cover claim-based
 * authorization, argument and exception helpers, the service base class, data annotations and
 * their messages, object and collection extensions, time and performance utilities, HTTP content
 * encoding and quality negotiation, URI strings, the async timer and some small factories. Each
 * test builds its inputs inline; the nested classes exist only to give the helpers something to
 * reflect over or run. Some tests depend on the machine: one creates a performance counter
 * category if it is missing, and two depend on wall-clock timing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using MELSALIO.OIP.Common.Core;
using MELSALIO.OIP.Common.Core.Activation;
using MELSALIO.OIP.Common.Core.Authorization;
using MELSALIO.OIP.Common.Core.Collections;
using MELSALIO.OIP.Common.Core.DataAnnotations;
using MELSALIO.OIP.Common.Core.DateTime;
using MELSALIO.OIP.Common.Core.Diagnostics.Performance;
using MELSALIO.OIP.Common.Core.ExceptionHandling;
using MELSALIO.OIP.Common.Core.Expression;
using MELSALIO.OIP.Common.Core.Http;
using MELSALIO.OIP.Common.Core.Http.Encoding;
using MELSALIO.OIP.Common.Core.Reflection;
using MELSALIO.OIP.Common.Core.Service;
using MELSALIO.OIP.Common.Core.Text;
using MELSALIO.OIP.Common.Core.Threading.Tasks;
using MELSALIO.OIP.Common.Core.Timers;
using MELSALIO.OIP.Common.Core.Uri;
using MELSALIO.OIP.Common.Core.Validation;
using Xunit;

namespace Tests
{
    public class CoreTests
    {
        /// <summary>
        /// With no roles the identity has no claims at all. ClaimRequirementsAndGroups uses this to
        /// show that a wildcard still needs a claim to match.
        /// </summary>
        static ClaimsPrincipal Principal(params string[] roles)
        {
            return new ClaimsPrincipal(new ClaimsIdentity(roles.Select(r => new Claim("role", r))));
        }

        static ClaimsGroup Group(params string[] values)
        {
            return new ClaimsGroup { ClaimRequirements = values.Select(v => new ClaimRequirement { Type = "role", Value = v }).ToArray() };
        }

        [Fact]
        public void ClaimRequirementsAndGroups()
        {
            // A "*" value accepts any claim value.
            Assert.True(new ClaimRequirement { Value = "*" }.IsSatisfied("anything"));
            // "?" is not a wildcard: it fails even against the identical value "?".
            Assert.False(new ClaimRequirement { Value = "?" }.IsSatisfied("?"));
            // When ValuePattern is set, the regular expression decides the match, and the
            // non-matching Value "x" does not prevent it.
            Assert.True(new ClaimRequirement { Value = "x", ValuePattern = "^adm" }.IsSatisfied("admin"));
            // Plain values compare without regard to case.
            Assert.True(new ClaimRequirement { Value = "Admin" }.IsSatisfied("admin"));
            // Score comes out as 1 for a group with the requirements "*", "admin" and "?".
            Assert.Equal(1, Group("*", "admin", "?").Score);
            // Case is ignored when a group is checked against a principal too: the claim ADMIN
            // satisfies the requirement admin.
            Assert.True(Group("admin").Execute(Principal("ADMIN")));
            // A wildcard requirement still needs a claim of its type, so a principal with no
            // claims fails it.
            Assert.False(Group("*").Execute(Principal()));
        }

        [Fact]
        public void PermissionPolicyNodeResultAndActiveGroups()
        {
            // The admins group is kept in a variable so the test can check that the active-groups
            // result holds that same group.
            var admins = Group("admin");
            var node = new PermissionPolicyNode { PolicyAction = PermissionAction.Deny, ClaimsGroupsList = new[] { admins, Group("guest") } };

            // A principal matching any listed group gets the node's own action, Deny. A principal
            // matching none gets the other action, Allow.
            Assert.Equal(PermissionAction.Deny, node.Result(Principal("admin")));
            Assert.Equal(PermissionAction.Allow, node.Result(Principal("user")));
            Assert.Equal(new[] { admins }, node.GetActiveClaimsGroups(Principal("admin")));
            // When no group matches, the result is null, not an empty sequence, so callers must
            // check for null.
            Assert.Null(node.GetActiveClaimsGroups(Principal()));
        }

        [Fact]
        public void SecureStringRoundTrip()
        {
            Assert.Equal("p@ss", "p@ss".ToSecureString().ToUnsecureString());
        }

        [Fact]
        public void ArgumentChecksNameTheArgument()
        {
            string city = null;
            // The expression overload takes the name from the captured variable, here city. The
            // object overload takes the name as a string argument.
            Assert.Equal("city", Assert.Throws<ArgumentNullException>(() => Argument.Required(() => city, city)).ParamName);
            Assert.Equal("instance", Assert.Throws<ArgumentNullException>(() => Argument.Required((object)null, "instance")).ParamName);
            var count = -1;
            // The predicate overload throws ArgumentException, not ArgumentNullException, when the
            // value fails the check. Here -1 fails c > 0.
            var e = Assert.Throws<ArgumentException>(() => Argument.Required(() => count, c => c > 0, count));
            // The expected text uses \r\n and a "Parameter name:" line. This is the form
            // ArgumentException's message takes on .NET Framework and Mono; newer .NET puts the
            // name in parentheses instead, so this assertion is tied to the runtime.
            Assert.Equal("Value is invalid.\r\nParameter name: count", e.Message);
        }

        [Fact]
        public void ExpressionHelpersGetName()
        {
            var uri = new System.Uri("http://a/");
            // GetName returns the member name for a property access and null when the body is a
            // method call. It also works on a lambda that takes a parameter.
            Assert.Equal("Host", ExpressionHelpers.GetName(() => uri.Host));
            Assert.Null(ExpressionHelpers.GetName(() => uri.ToString()));
            Assert.Equal("Length", ExpressionHelpers.GetName((string s) => s.Length));
        }

        [Fact]
        public void ExceptionWrapperHandlerWrapsOrMapsWhatItCatches()
        {
            // With one type argument, every exception is wrapped in ServiceException. The wrapper
            // keeps the original message and has the original as its InnerException.
            var wrapped = Assert.Throws<ServiceException>(() => ExceptionWrapperHandler.Invoke<ServiceException>(() => throw new IOException("disk")));
            Assert.Equal("disk", wrapped.Message);
            Assert.IsType<IOException>(wrapped.InnerException);
            // With two type arguments, only the first type is caught. A mapping function can build
            // the exception that is then thrown.
            Assert.Equal("m", Assert.Throws<ServiceException>(() => ExceptionWrapperHandler.Invoke<IOException, ServiceException>(() => throw new IOException(), e => new ServiceException("m"))).Message);
            Action timeout = () => throw new TimeoutException();
            // An exception of any other type, here TimeoutException, passes through unchanged.
            Assert.Throws<TimeoutException>(() => ExceptionWrapperHandler.Invoke<IOException, ServiceException>(timeout, "m"));
            // The function overload returns the delegate's result when nothing is thrown.
            Assert.Equal(3, ExceptionWrapperHandler.Invoke<ServiceException, int>(() => 3));
        }

        [Fact]
        public async Task ExceptionWrapperHandlerAsync()
        {
            // Task.Yield makes the exception come from the awaited task after the first await. The
            // handler therefore has to observe the faulted task, not just a synchronous throw.
            var wrapped = await Assert.ThrowsAsync<ServiceException>(() => ExceptionWrapperHandler.InvokeAsync<ServiceException>(async () =>
            {
                await Task.Yield();
                throw new IOException("late");
            }, "failed"));
            // A message argument replaces the inner exception's message in the wrapper.
            Assert.Equal("failed", wrapped.Message);
            Assert.IsType<IOException>(wrapped.InnerException);
            // This lambda throws before it returns any task. The handler still turns that
            // synchronous throw into a ServiceException through the mapper.
            await Assert.ThrowsAsync<ServiceException>(() => ExceptionWrapperHandler.InvokeAsync<ServiceException>(() => throw new IOException(), e => new ServiceException("mapped")));
        }

        /// <summary>
        /// Counts OnStart and OnStop calls and throws Failure from OnStart when it is set. Its
        /// Dispose does nothing.
        /// </summary>
        class CountingService : BaseService
        {
            public int Starts, Stops;
            public Exception Failure;

            protected override void OnStart()
            {
                Starts++;
                if (Failure != null) throw Failure;
            }

            protected override void OnStop()
            {
                Stops++;
            }

            protected override void Dispose(bool disposing)
            {
            }
        }

        [Fact]
        public void BaseServiceStartsAndStopsOnceAndWrapsFailures()
        {
            // Start on a started service and Stop on a stopped one do nothing. The sequence start,
            // start, stop, stop, start therefore gives 2 starts and 1 stop.
            var service = new CountingService();
            service.Start();
            service.Start();
            service.Stop();
            service.Stop();
            service.Start();
            Assert.Equal(2, service.Starts);
            Assert.Equal(1, service.Stops);

            var failure = new InvalidOperationException("boom");
            var failing = new CountingService { Failure = failure };
            // An exception from OnStart reaches the caller wrapped in ServiceException, with the
            // original as its InnerException.
            Assert.Same(failure, Assert.Throws<ServiceException>(() => failing.Start()).InnerException);
            // After the failed start the service counts as started. This Start does not call
            // OnStart again, so Starts stays at 1.
            failing.Start();
            Assert.Equal(1, failing.Starts);
        }

        /// <summary>
        /// Other names a property that does not exist, so the missing-property error can be
        /// triggered.
        /// </summary>
        class Range
        {
            [LessThanCompareTo("High")]
            public int Low { get; set; }

            public int High { get; set; }

            [LessThanCompareTo("Missing")]
            public int Other { get; set; }
        }

        class Link
        {
            [WellFormedUri(UriKind.Absolute)]
            public string Href { get; set; }
        }

        [Fact]
        public void DataAnnotationsAndTheirResourceMessages()
        {
            var range = new Range { Low = 5, High = 5 };
            var lessThan = new LessThanCompareToAttribute("High");
            // 5 is not less than High (5), so the comparison is strict. The message comes from the
            // library's resources and names both properties.
            var result = lessThan.GetValidationResult(5, new ValidationContext(range) { MemberName = "Low", DisplayName = "Low" });
            Assert.Equal("The value of property 'Low' are less than specified value 'High'.", result.ErrorMessage);
            // 4 < 5 passes, and a passing value gives a null result.
            Assert.Null(lessThan.GetValidationResult(4, new ValidationContext(range) { DisplayName = "Low" }));
            // A named property that does not exist on the object throws InvalidOperationException
            // rather than giving a validation error.
            var missing = Assert.Throws<InvalidOperationException>(() => new LessThanCompareToAttribute("Missing").GetValidationResult(1, new ValidationContext(range) { DisplayName = "Other" }));
            Assert.Equal("Property 'Missing' NOT found in entity.", missing.Message);
            // A value that is not comparable also throws instead of failing validation.
            var notComparable = Assert.Throws<InvalidOperationException>(() => lessThan.GetValidationResult(new object(), new ValidationContext(range) { DisplayName = "Low" }));
            Assert.Equal("Property 'Low' is NOT comparable.", notComparable.Message);

            var uri = new WellFormedUriAttribute(UriKind.Absolute);
            // Both an escaped and an unescaped space in the path are accepted. Text that is not an
            // absolute URI is rejected, and so is null.
            Assert.True(uri.IsValid("http://example.com/a%20b?x=1"));
            Assert.True(uri.IsValid("http://example.com/a b"));
            Assert.False(uri.IsValid("not a link"));
            Assert.False(uri.IsValid(null));

            // The list starts with one entry to show that TryValidate appends messages and does
            // not clear the list.
            var errors = new List<string> { "earlier" };
            // A relative path fails the Absolute kind given to WellFormedUri on Link.Href.
            Assert.False(new DataAnnotationValidator().TryValidate(new Link { Href = "/relative" }, errors));
            Assert.Equal(new[] { "earlier", "Invalid url format exception, unconforming to \"schemaName://serverName/path?matrix;parameterName=parameterValue\"." }, errors);
            Assert.True(new DataAnnotationValidator().TryValidate(new Link { Href = "https://x/" }, errors));
        }

        class Person
        {
            public string Name { get; set; }
            public int Age { get; set; }
            public List<string> Tags { get; set; }
        }

        class Resource : IDisposable
        {
            public bool Disposed;

            public void Dispose()
            {
                Disposed = true;
            }
        }

        [Fact]
        public void ObjectAndEnumerableExtensions()
        {
            var person = new Person { Name = "Ann", Age = 30, Tags = new List<string> { "a", "b" } };
            // ToPropertyString orders properties by name and writes a list as {a,b}. The extra
            // key-value pairs come after the properties, and every entry is joined by ";".
            Assert.Equal("Age=30;Name=Ann;Tags={a,b};k=v", person.ToPropertyString(new KeyValuePair<string, string>("k", "v")));
            // On a sequence, each item becomes one line ending in a newline. A null string is
            // written as nothing and an empty list as {}.
            Assert.Equal("Age=0;Name=;Tags={}" + Environment.NewLine, new[] { new Person { Tags = new List<string>() } }.ToPropertyString());

            var copy = new Person { Name = "Bob", Age = 1 };
            // Only the named properties are copied: Age becomes 30 while Name stays "Bob".
            person.CopyTo(copy, new[] { "Age" });
            Assert.Equal("Bob", copy.Name);
            Assert.Equal(30, copy.Age);
            // An unknown name is skipped without an error, and Name is still copied.
            person.CopyTo(copy, new[] { "Unknown", "Name" });
            Assert.Equal("Ann", copy.Name);

            // The cast selects the Dispose extension on object, which must reach the instance's
            // own Dispose.
            var resource = new Resource();
            ((object)resource).Dispose();
            Assert.True(resource.Disposed);
        }

        [Fact]
        public void DictionaryGetValueConvertsOrRejectsAMissingKey()
        {
            var values = new Dictionary<string, object> { { "n", "42" } };
            // The stored string "42" is converted to int. A missing key throws ArgumentException,
            // not KeyNotFoundException.
            Assert.Equal(42, values.GetValue<int>("n"));
            Assert.Throws<ArgumentException>(() => values.GetValue<int>("m"));
        }

        [Fact]
        public void UnixTimeAndDateTimeProvider()
        {
            // 86400 seconds is exactly one day after the Unix epoch, returned as UTC.
            Assert.Equal(new System.DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), 86400L.FromUnixTimeSeconds());
            // ToUnixTimeSeconds truncates: 999 ms into the second day still gives 86400.
            Assert.Equal(86400L, new System.DateTime(1970, 1, 2, 0, 0, 0, 999, DateTimeKind.Utc).ToUnixTimeSeconds());
            var provider = new DefaultDateTimeProvider();
            Assert.Equal(DateTimeKind.Utc, provider.UtcNow.Kind);
            // Now and UtcNow are read at different moments, so the test allows up to 5 seconds
            // between them.
            Assert.True(Math.Abs((provider.Now.ToUniversalTime() - provider.UtcNow).TotalSeconds) < 5);
        }

        [Fact]
        public void PerformanceCountersOnAnExistingCategory()
        {
            const string category = "ProofsAndAlgorithmsTests";
            // Creating a category needs the right to register performance counters, usually
            // administrator rights on Windows. Once created, the category stays registered for
            // later runs.
            if (!System.Diagnostics.PerformanceCounterCategory.Exists(category))
            {
                // An AverageCount64 counter needs its AverageBase counter directly after it in the
                // collection, which is why TimeBase follows Time.
                System.Diagnostics.PerformanceCounterCategory.Create(category, "tests", System.Diagnostics.PerformanceCounterCategoryType.SingleInstance, new System.Diagnostics.CounterCreationDataCollection
                {
                    new System.Diagnostics.CounterCreationData("Calls", "", System.Diagnostics.PerformanceCounterType.NumberOfItems64),
                    new System.Diagnostics.CounterCreationData("Time", "", System.Diagnostics.PerformanceCounterType.AverageCount64),
                    new System.Diagnostics.CounterCreationData("TimeBase", "", System.Diagnostics.PerformanceCounterType.AverageBase),
                });
            }

            // This PerformanceCounter is the core library's type; the System.Diagnostics counters
            // below are named in full.
            using (var counter = new PerformanceCounter(category, "Calls"))
            {
                // Increment and IncrementBy return the counter's new value: 1, then 1 + 5 = 6.
                Assert.Equal(1, counter.Increment());
                Assert.Equal(6, counter.IncrementBy(5));
            }
            using (var average = new AveragePerformanceCounter(category, "Time"))
            using (var time = new System.Diagnostics.PerformanceCounter(category, "Time"))
            using (var timeBase = new System.Diagnostics.PerformanceCounter(category, "TimeBase"))
            {
                // The call adds 10 to Time and 2 to its base TimeBase, as the raw values read
                // through plain counters show; as an average that is 10 / 2 = 5.
                average.IncrementBy(2, 10);
                Assert.Equal(10, time.RawValue);
                Assert.Equal(2, timeBase.RawValue);
            }
            // The mock's IncrementBy returns 0 even when 5 is added.
            Assert.Equal(0, new MockPerformanceCounter().IncrementBy(5));
        }

        [Fact]
        public void StopwatchRaisesStoppedOnDispose()
        {
            // elapsed stays null if Stopped never fires, and null >= 15 is false. The assertion
            // therefore also catches a missing event.
            long? elapsed = null;
            using (var stopwatch = new MELSALIO.OIP.Common.Core.Diagnostics.Stopwatch())
            {
                stopwatch.Stopped += ms => elapsed = ms;
                Thread.Sleep(20);
            }
            // Disposing the stopwatch raised Stopped with the elapsed milliseconds. 15 rather than
            // 20 leaves room for timer resolution.
            Assert.True(elapsed >= 15);
        }

        [Fact]
        public async Task EncodedContentWritesThroughTheEncoder()
        {
            // The wrapper takes the inner content's content type. leaveOpen true keeps the
            // GZipStream from closing the output stream it wraps when it is disposed.
            var content = new EncodedContent(new StringContent("hello hello hello"), s => new GZipStream(s, CompressionMode.Compress, true));
            Assert.Equal("text/plain; charset=utf-8", content.Headers.ContentType.ToString());
            // Reading the content runs the body through the encoder, so the bytes are gzip data
            // that decompress back to the original text.
            var compressed = await content.ReadAsByteArrayAsync();
            using (var reader = new StreamReader(new GZipStream(new MemoryStream(compressed), CompressionMode.Decompress)))
            {
                Assert.Equal("hello hello hello", reader.ReadToEnd());
            }
        }

        [Fact]
        public void QualityHeaderNegotiation()
        {
            var accept = new HttpRequestMessage().Headers.AcceptEncoding;
            // Parsing keeps each token's case as written (DEFLATE) and records br's q=0 as a
            // refusal.
            accept.ParseAdd("gzip;q=0.5, DEFLATE, br;q=0");
            // DEFLATE has the default quality 1, above gzip's 0.5, and matches the supported
            // "deflate" without regard to case. The returned value keeps the header's casing.
            Assert.Equal("DEFLATE", accept.FindBestMatchFromSupported(new[] { "gzip", "deflate", "br" }).Value);
            // br is listed but with q=0. When it is the only supported encoding there is no match,
            // and the result is null.
            Assert.Null(accept.FindBestMatchFromSupported(new[] { "br" }));
            // Contains looks only at whether a token is listed, whatever its quality.
            Assert.True(accept.Contains("br"));
            Assert.False(accept.Contains("identity"));
            // Explicitly acceptable means listed with a quality above 0, as gzip at 0.5 is. A
            // listed token with q=0 is neither acceptable nor counted as missing.
            Assert.True(accept.IsExplicitlyAcceptable("gzip"));
            Assert.False(accept.IsExplicitlyAcceptable("br"));
            // Explicitly not acceptable means listed with q=0; gzip at 0.5 is not.
            Assert.True(accept.IsExplicitlyNotAcceptable("br"));
            Assert.False(accept.IsExplicitlyNotAcceptable("gzip"));
        }

        [Fact]
        public void UriPathStrings()
        {
            // Each parenthesised group that follows a segment name is removed.
            Assert.Equal("Orders/Items", "Orders(1)/Items(2)".RemoveODataParameter());
            // A group at the very start of the string stays, as does the stray closing parenthesis
            // in the next case.
            Assert.Equal("(1)Orders", "(1)Orders".RemoveODataParameter());
            Assert.Equal("Orders)/Items", "Orders)/Items(2)".RemoveODataParameter());
            // Paths compare equal despite a trailing slash, but letter case must match.
            Assert.True("a/b/".IsEqualUriPath("a/b"));
            Assert.False("a/B".IsEqualUriPath("a/b"));
        }

        [Fact]
        public async Task AsyncTimerRunsEachIntervalUntilCanceled()
        {
            var runs = 0;
            var cancel = new CancellationTokenSource();
            // The callback cancels the token on its second run, so the timer task ends canceled
            // after exactly two runs, 20 ms apart. The out parameter returns the running task.
            AsyncTimerFactory.Create(token =>
            {
                if (Interlocked.Increment(ref runs) == 2) cancel.Cancel();
                return Task.CompletedTask;
            }, TimeSpan.FromMilliseconds(20), cancel.Token, out var timer);

            // Awaiting a canceled task throws OperationCanceledException or a subclass such as
            // TaskCanceledException, which is why ThrowsAnyAsync is used.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => timer);
            // No third run happens once the token is canceled.
            Assert.Equal(2, runs);
            Assert.True(timer.IsCanceled);
        }

        class Keyed
        {
            [Key]
            public int Id { get; set; }

            public string Name { get; set; }
        }

        [Fact]
        public void SmallHelpers()
        {
            // Create returns a factory delegate, and calling it builds a Resource typed as
            // IDisposable.
            Assert.IsType<Resource>(TypeActivator.Create<IDisposable>(typeof(Resource))());
            // An id from Generate passes IsValid.
            Assert.True(IdGenerator.IsValid(IdGenerator.Generate()));
            Assert.False(IdGenerator.IsValid(Guid.Empty));
            // IsKey is true for the [Key] property Id and false for Name.
            Assert.True(typeof(Keyed).GetProperty("Id").IsKey());
            Assert.False(typeof(Keyed).GetProperty("Name").IsKey());
            // Complete is a task that has already completed.
            Assert.True(TaskResult.Complete.IsCompleted);
        }
    }
}
