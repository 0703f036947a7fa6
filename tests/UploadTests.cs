/*
 * Feeds the optimizer real HttpPostedFile objects by running a hand-built multipart POST through
 * System.Web. UploadRequest supplies the request headers and body and discards all response
 * output. Upload wraps it in an HttpContext and takes the parsed file. The tests then check the
 * returned JPEG bytes, the empty-upload case and saving an upload to a path.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Web;
using Xunit;
using static TORLANEX.ImageOptimizer.NET.Tests.ImageOptimizerTests;

namespace TORLANEX.ImageOptimizer.NET.Tests
{
    public class UploadTests
    {
        /// <summary>
        /// A multipart/form-data POST with one file field, parsed by System.Web itself.
        /// </summary>
        class UploadRequest : HttpWorkerRequest
        {
            /// <summary>
            /// Full request body: the part headers, the file bytes and the closing boundary.
            /// </summary>
            byte[] _Body;
            public UploadRequest(byte[] file)
            {
                MemoryStream body = new MemoryStream();
                // Boundary b must match the one declared in the Content-Type header. The blank
                // line ends the part headers, so the file bytes follow directly.
                byte[] head = Encoding.ASCII.GetBytes("--b\r\nContent-Disposition: form-data; name=\"image\"; filename=\"p.png\"\r\nContent-Type: image/png\r\n\r\n");
                // The leading CRLF ends the file data, and the trailing double dash marks the
                // final boundary.
                byte[] tail = Encoding.ASCII.GetBytes("\r\n--b--\r\n");
                body.Write(head, 0, head.Length);
                body.Write(file, 0, file.Length);
                body.Write(tail, 0, tail.Length);
                _Body = body.ToArray();
            }
            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentType) return "multipart/form-data; boundary=b";
                // The length covers the whole body, including the multipart framing, not just the
                // file.
                if (index == HeaderContentLength) return _Body.Length.ToString();
                // Every other known header is reported as absent.
                return null;
            }
            public override byte[] GetPreloadedEntityBody() { return _Body; }
            /// <summary>
            /// Declaring the preloaded body complete lets the runtime take the entire body from
            /// GetPreloadedEntityBody.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override string GetUriPath() { return "/Upload.ashx"; }
            public override string GetQueryString() { return ""; }
            public override string GetRawUrl() { return "/Upload.ashx"; }
            public override string GetHttpVerbName() { return "POST"; }
            public override string GetHttpVersion() { return "HTTP/1.1"; }
            public override string GetRemoteAddress() { return "127.0.0.1"; }
            public override int GetRemotePort() { return 0; }
            public override string GetLocalAddress() { return "127.0.0.1"; }
            public override int GetLocalPort() { return 80; }
            /// <summary>
            /// Response calls do nothing, because only the parsed request is used.
            /// </summary>
            public override void SendStatus(int statusCode, string statusDescription) { }
            public override void SendKnownResponseHeader(int index, string value) { }
            public override void SendUnknownResponseHeader(string name, string value) { }
            public override void SendResponseFromMemory(byte[] data, int length) { }
            public override void SendResponseFromFile(string filename, long offset, long length) { }
            public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
            public override void FlushResponse(bool finalFlush) { }
            public override void EndOfRequest() { }
        }

        static HttpPostedFile Upload(byte[] file)
        {
            // Request.Files parses the multipart body built above. Index 0 is the single image
            // field.
            return new HttpContext(new UploadRequest(file)).Request.Files[0];
        }

        static byte[] Png(int width, int height)
        {
            MemoryStream png = new MemoryStream();
            // Encodes a solid grey picture as PNG bytes to serve as the upload payload.
            Picture(width, height, Grey).Save(png, ImageFormat.Png);
            return png.ToArray();
        }

        [Fact]
        public void OptimizeUpload_ReturnsFittedJpegBytes_AndEmptyForEmptyUpload()
        {
            ImageOptimizer optimizer = new ImageOptimizer(200, 200, 80);
            // 400x300 fits to 200x150, and the returned bytes must decode as JPEG. A zero-length
            // upload must give an empty array rather than an error.
            Assert.Equal(new Size(200, 150), JpegSize(optimizer.Optimize(Upload(Png(400, 300)))));
            Assert.Empty(optimizer.Optimize(Upload(new byte[0])));
        }

        [Fact]
        public void OptimizeUploadToFile_SavesFittedJpeg()
        {
            string path = TempFile(null);
            // The overload that takes a path writes the JPEG to that file. Here 300x600 fits to
            // 100x200.
            new ImageOptimizer(200, 200, 80).Optimize(Upload(Png(300, 600)), path);
            Assert.Equal(new Size(100, 200), JpegSize(File.ReadAllBytes(path)));
        }
    }
}
