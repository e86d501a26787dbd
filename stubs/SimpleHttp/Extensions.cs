// Stand-in for the SimpleHTTP response/request helpers: chained With* setters on HttpListenerResponse,
// As* writers that send the body and close the response, and ParseBody for form and multipart uploads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace SimpleHttp
{
    public static class ResponseExtensions
    {
        private static readonly Dictionary<string, string> mimeTypes = new(StringComparer.OrdinalIgnoreCase)
        {
            [".html"] = "text/html", [".htm"] = "text/html", [".js"] = "text/javascript", [".mjs"] = "text/javascript",
            [".css"] = "text/css", [".json"] = "application/json", [".map"] = "application/json", [".txt"] = "text/plain",
            [".xml"] = "application/xml", [".csv"] = "text/csv", [".pdf"] = "application/pdf", [".png"] = "image/png",
            [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".gif"] = "image/gif", [".svg"] = "image/svg+xml",
            [".ico"] = "image/x-icon", [".webp"] = "image/webp", [".woff"] = "font/woff", [".woff2"] = "font/woff2",
            [".ttf"] = "font/ttf", [".mp3"] = "audio/mpeg", [".wav"] = "audio/wav", [".mp4"] = "video/mp4",
        };

        public static HttpListenerResponse WithCORS(this HttpListenerResponse response)
        {
            response.AddHeader("Access-Control-Allow-Origin", "*");
            response.AddHeader("Access-Control-Allow-Methods", "GET, POST, PUT, PATCH, DELETE, OPTIONS");
            response.AddHeader("Access-Control-Allow-Headers", "*, Authorization");
            response.AddHeader("Access-Control-Expose-Headers", "*");
            return response;
        }

        public static HttpListenerResponse WithCode(this HttpListenerResponse response, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            response.StatusCode = (int)statusCode;
            return response;
        }

        public static HttpListenerResponse WithContentType(this HttpListenerResponse response, string contentType)
        {
            response.ContentType = contentType;
            return response;
        }

        public static HttpListenerResponse WithHeader(this HttpListenerResponse response, string name, string value)
        {
            response.AddHeader(name, value);
            return response;
        }

        public static void AsText(this HttpListenerResponse response, string text, string mime = "text/html")
        {
            Send(response, Encoding.UTF8.GetBytes(text ?? ""), mime);
        }

        /// <summary>
        /// The request argument is ignored here and in AsFile, so the whole body is always sent.
        /// SimpleHTTP uses the request's Range header to answer partial content.
        /// </summary>
        public static void AsBytes(this HttpListenerResponse response, HttpListenerRequest request, byte[] data, string mime = "octet/stream")
        {
            Send(response, data ?? Array.Empty<byte>(), mime);
        }

        /// <summary>Sends the file with a type from its extension; a missing file is answered with 404.</summary>
        public static void AsFile(this HttpListenerResponse response, HttpListenerRequest request, string fileName)
        {
            if (!File.Exists(fileName))
            {
                response.WithCode(HttpStatusCode.NotFound).AsText("Not Found");
                return;
            }
            Send(response, File.ReadAllBytes(fileName),
                mimeTypes.TryGetValue(Path.GetExtension(fileName), out string mime) ? mime : "application/octet-stream");
        }

        private static void Send(HttpListenerResponse response, byte[] data, string mime)
        {
            response.ContentType = mime;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }
    }

    /// <summary>A file from a multipart/form-data body.</summary>
    public class HttpFile
    {
        private readonly byte[] value;

        internal HttpFile(string fileName, byte[] value)
        {
            FileName = fileName;
            this.value = value;
        }

        public string FileName { get; }

        /// <summary>Writes the file to path, creating its folder.</summary>
        public void Save(string path)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(path, value);
        }
    }

    public static class RequestExtensions
    {
        /// <summary>
        /// Reads the body: url-encoded and multipart form fields go into args, multipart files are
        /// returned by field name. Other bodies are left unread.
        /// </summary>
        public static Dictionary<string, HttpFile> ParseBody(this HttpListenerRequest request, Dictionary<string, string> args)
        {
            var files = new Dictionary<string, HttpFile>();
            string contentType = request.ContentType ?? "";
            if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                using var reader = new StreamReader(request.InputStream, request.ContentEncoding);
                var form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                foreach (string key in form.AllKeys)
                    if (key != null) args[key] = form[key];
                return files;
            }
            Match boundary = Regex.Match(contentType, "boundary=(?:\"([^\"]+)\"|([^;]+))", RegexOptions.IgnoreCase);
            if (!contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) || !boundary.Success)
                return files;

            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + (boundary.Groups[1].Success ? boundary.Groups[1].Value : boundary.Groups[2].Value.Trim()));
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            int position = body.AsSpan().IndexOf(delimiter);
            while (position >= 0)
            {
                int partStart = position + delimiter.Length + 2; // the CRLF after the delimiter ("--" at the end)
                if (partStart > body.Length) break;
                int next = body.AsSpan(partStart).IndexOf(delimiter);
                if (next < 0) break;
                next += partStart;
                int headersLength = body.AsSpan(partStart, next - partStart).IndexOf(headerEnd);
                if (headersLength >= 0)
                {
                    string headers = Encoding.UTF8.GetString(body, partStart, headersLength);
                    int dataStart = partStart + headersLength + 4;
                    byte[] data = body[dataStart..Math.Max(dataStart, next - 2)]; // drop the CRLF before the delimiter
                    string name = Parameter(headers, "name");
                    string fileName = Parameter(headers, "filename");
                    if (fileName != null)
                        files[name ?? ""] = new HttpFile(fileName, data);
                    else if (name != null)
                        args[name] = Encoding.UTF8.GetString(data);
                }
                position = next;
            }
            return files;
        }

        /// <summary>A Content-Disposition parameter, quoted or not; null when absent.</summary>
        private static string Parameter(string headers, string name)
        {
            Match m = Regex.Match(headers, "\\b" + name + "=(?:\"([^\"]*)\"|([^;\\r\\n]*))", RegexOptions.IgnoreCase);
            return !m.Success ? null : m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value.Trim();
        }
    }
}
