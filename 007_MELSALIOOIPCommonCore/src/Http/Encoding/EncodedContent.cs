/*
 * Wraps an HttpContent so that, when the wrapper is sent, the inner bytes are copied through a
 * stream produced by the caller's encoder into the target stream. The constructor copies the inner
 * headers. The length is reported as unknown because the encoded size can differ.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace MELSALIO.OIP.Common.Core.Http.Encoding
{
    public class EncodedContent : HttpContent
    {
        readonly HttpContent content;
        readonly Func<Stream, Stream> encoder;
        public EncodedContent(HttpContent content, Func<Stream, Stream> encoder)
        {
            if (content == null)
            {
                // When content is null, the fields stay null, no headers are copied, and
                // serialization writes nothing.
                return;
            }

            this.content = content;
            this.encoder = encoder;
            content.Headers.ToList().ForEach(x => Headers.TryAddWithoutValidation(x.Key, x.Value));
        }

        protected override bool TryComputeLength(out long length)
        {
            // we can't know the length of the content being pushed to the output stream
            length = -1;
            return false;
        }
        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {

            // The inner content is disposed after the copy.
            using (var content = this.content)
            {
                if (this.content != null)
                {
                    // Disposing the encoder's stream before returning lets it write any bytes it
                    // still holds.
                    using (var output = this.encoder(stream))
                    {
                        await this.content.CopyToAsync(output).ConfigureAwait(false);
                    }
                }
            }
        }
    }
}
