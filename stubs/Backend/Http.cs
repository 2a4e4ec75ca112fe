// Stand-in for the Elvilia backend, which cannot be had here: request, response and routing helpers
// over System.Net.HttpListener, plus a small multipart/form-data reader for the S3-style upload.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elvilia.Stubs.Backend
{
    /// <summary>Thrown by handlers; the dispatcher answers with the status and a JSON {"error": message}.</summary>
    internal class HttpError : Exception
    {
        public readonly int Status;
        public HttpError(int status, string message) : base(message) { Status = status; }
    }

    internal class Req
    {
        public HttpListenerRequest Raw;
        public string Method, Path;     // Path is the raw (still escaped) path without the query
        public NameValueCollection Query;
        public byte[] Body;
        public Match Match;

        /// <summary>A named path segment of the route, unescaped.</summary>
        public string this[string name] => Uri.UnescapeDataString(Match.Groups[name].Value);
        public string RawGroup(string name) => Match.Groups[name].Value;
        public string Text => Encoding.UTF8.GetString(Body);
        public NameValueCollection Form() => HttpUtility.ParseQueryString(Text);

        public string Bearer => Raw.Headers["Authorization"] is string h && h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
            ? h.Substring(7).Trim() : null;

        public JToken Json()
        {
            if (Body.Length == 0) return null;
            try { return JToken.Parse(Text); }
            catch (JsonException e) { throw new HttpError(400, "body is not JSON: " + e.Message); }
        }

        public JObject JsonObject() => Json() as JObject ?? throw new HttpError(400, "a JSON object body is expected");

        /// <summary>Query value taken from the raw URL without unescaping (for digests over escaped text).</summary>
        public string RawQuery(string name)
        {
            var q = Raw.RawUrl.IndexOf('?') < 0 ? "" : Raw.RawUrl.Substring(Raw.RawUrl.IndexOf('?') + 1);
            return q.Split('&').Where(p => p.StartsWith(name + "=")).Select(p => p.Substring(name.Length + 1)).FirstOrDefault();
        }
    }

    internal class Resp
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public byte[] Body = new byte[0];
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

        /// <summary>JSON of the value; a string value is taken as JSON text already.</summary>
        public static Resp Json(object value, int status = 200) =>
            new Resp { Status = status, Body = Encoding.UTF8.GetBytes(value as string ?? JsonConvert.SerializeObject(value)) };

        public static Resp Text(string text, int status = 200, string type = "text/plain; charset=utf-8") =>
            new Resp { Status = status, ContentType = type, Body = Encoding.UTF8.GetBytes(text) };

        public static Resp Page(string title, string bodyHtml) =>
            Text(string.Format("<!DOCTYPE html><html><head><title>{0}</title></head><body><h1>{0}</h1>{1}" +
                "<p><small>Elvilia backend stand-in</small></p></body></html>", HttpUtility.HtmlEncode(title), bodyHtml),
                200, "text/html; charset=utf-8");

        public static Resp Redirect(string location)
        {
            var r = new Resp { Status = 302, ContentType = "text/plain" };
            r.Headers["Location"] = location;
            return r;
        }

        public static Resp Empty(int status) => new Resp { Status = status, ContentType = "text/plain" };
    }

    /// <summary>Routes like "/api/v1/users/{id}" ({x} = one segment, {*x} = the rest) to handlers.</summary>
    internal class Router
    {
        private class Route { public string Method; public Regex Pattern; public Func<Req, Resp> Handler; public bool Unlocked; }
        private readonly List<Route> _routes = new List<Route>();

        /// <summary>Unlocked handlers run without the store lock (only the long-poll subscribe needs that).</summary>
        public void On(string method, string pattern, Func<Req, Resp> handler, bool unlocked = false)
        {
            var regex = Regex.Replace(pattern.Replace(".", @"\."), @"\{(\*?)(\w+)\}",
                m => m.Groups[1].Value == "*" ? "(?<" + m.Groups[2].Value + ">.*)" : "(?<" + m.Groups[2].Value + ">[^/]+)");
            _routes.Add(new Route { Method = method, Pattern = new Regex("^" + regex + "/?$", RegexOptions.IgnoreCase),
                Handler = handler, Unlocked = unlocked });
        }

        /// <summary>Finds the handler; null when nothing matches (404), HttpError 405 when only the method differs.</summary>
        public Func<Req, Resp> Find(Req req, out bool unlocked)
        {
            unlocked = false;
            var pathMatched = false;
            foreach (var route in _routes)
            {
                var m = route.Pattern.Match(req.Path);
                if (!m.Success) continue;
                pathMatched = true;
                if (route.Method != "*" && route.Method != req.Method) continue;
                req.Match = m;
                unlocked = route.Unlocked;
                return route.Handler;
            }
            if (pathMatched) throw new HttpError(405, "method not allowed");
            return null;
        }
    }

    /// <summary>One part of a multipart/form-data body.</summary>
    internal class FormPart
    {
        public string Name, FileName, ContentType;
        public byte[] Data;
        public string Text => Encoding.UTF8.GetString(Data);
    }

    internal static class Multipart
    {
        public static List<FormPart> Parse(string contentType, byte[] body)
        {
            var b = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            if (!b.Success) throw new HttpError(400, "multipart/form-data with a boundary is expected");
            var delimiter = Encoding.ASCII.GetBytes("--" + b.Groups[1].Value);
            var parts = new List<FormPart>();
            var pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                var start = pos + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;  // closing delimiter
                // The multipart format allows spaces or tabs after a delimiter before its line
                // break, but this reader always skips exactly two bytes, so such padding ends up
                // in the part's headers.
                start += 2;                                                                           // CRLF after it
                var next = IndexOf(body, delimiter, start);
                if (next < 0) break;
                var headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (headerEnd < 0 || headerEnd > next) throw new HttpError(400, "malformed multipart part");
                var headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                var dataStart = headerEnd + 4;
                var dataLength = Math.Max(0, next - 2 - dataStart);                                   // CRLF before delimiter
                var data = new byte[dataLength];
                Buffer.BlockCopy(body, dataStart, data, 0, dataLength);
                parts.Add(new FormPart
                {
                    Name = Header(headers, @"\bname=""?([^"";\r\n]+)""?"),
                    FileName = Header(headers, @"\bfilename=""?([^"";\r\n]*)""?"),
                    ContentType = Header(headers, @"Content-Type:\s*([^\r\n]+)"),
                    Data = data
                });
                pos = next;
            }
            return parts;
        }

        private static string Header(string headers, string pattern)
        {
            var m = Regex.Match(headers, pattern, RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        private static int IndexOf(byte[] haystack, byte[] needle, int from)
        {
            for (var i = from; i <= haystack.Length - needle.Length; i++)
            {
                var j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }
    }
}
