using System.Diagnostics;
using MELSALIO.OIP.Common.Core.Validation;

namespace MELSALIO.OIP.Common.Core.Diagnostics.Tracing
{
    /// <summary>
    /// Defines traces output.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Gets a value indicating if logging is enabled.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Writes the message as given, with no formatting step. Callers that build the text by
        /// concatenation pay that cost even when IsEnabled is false, so they should check IsEnabled
        /// first, as WriteFormat's remarks describe. The type argument carries the trace event
        /// severity.
        /// </summary>
        void Write(string message, TraceEventType type);

        /// <summary>
        /// Formats and writes a trace message. If IsEnable is false then message will not be written and it will be discarded without formatting
        /// <para>The combination of this method, IsEnabled, and the other write methods<br/>
        /// provides the profiler with the option of determining which writes have likely been filtered<br/>
        /// and skipping a formatting call. Therefore, if the message being written is a formatted<br/>
        /// message or a concatenated string, it is recommended that the caller <b>always</b> call this<br/>
        /// method in a test like this:</para>
        /// <code>
        /// if (log.IsEnabled) {
        ///     log.WriteFormat("Some {0}", eventType, "message");
        /// } </code>
        /// This way you will avoid calls to WriteFormat when logging info or warning events
        /// without requiring the redundant check in your code for all possible event types.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">If <paramref name="format" /> is null.</exception>
        void WriteFormat(string format, TraceEventType type, params object[] arguments);
    }
}
