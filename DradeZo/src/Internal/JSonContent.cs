/*
 * Wraps any object as HTTP content. The object is serialized once, with Newtonsoft, in the
 * constructor, and that string is later written to the request stream.
 */
using Newtonsoft.Json;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace DradeZo.Internal
{
    class JSonContent : HttpContent
    {
        /// <summary>
        /// Setting this later changes both the bytes that are written and the reported length.
        /// </summary>
        internal string JSonString { get; set; }
        internal JSonContent(object objectToSerialize)
        {
            JSonString = Newtonsoft.Json.JsonConvert.SerializeObject(objectToSerialize);
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // The write runs on a pool thread through Task.Run.
            return Task.Run(() => {
                // The request stream is left open for the handler, and the encoding is UTF-8
                // without a BOM.
                using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
                {
                    writer.Write(JSonString);
                }
            });
        }

        protected override bool TryComputeLength(out long length)
        {
            // The length is the UTF-8 byte count of the stored string, which matches the BOM-less
            // writer. For example, a string containing é counts two bytes for that one character.
            length = Encoding.UTF8.GetByteCount(JSonString);
            return true;
        }
    }
}
