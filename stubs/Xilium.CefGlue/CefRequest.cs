// Stand-in for Xilium.CefGlue, the Chromium renderer binding, which cannot be had here: a request
// only carries its address, method, body and headers; nothing sends it.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Holds a request's address, method (GET when created), body and headers as plain data; header
    /// maps and element bytes are copied in and out, so callers only ever change their own copies.
    /// </summary>
    public sealed class CefRequest
    {
        private NameValueCollection _headers = new NameValueCollection();

        private CefRequest()
        {
            Method = "GET";
        }

        public static CefRequest Create()
        {
            return new CefRequest();
        }

        public string Url { get; set; }
        public string Method { get; set; }
        public CefPostData PostData { get; set; }

        public NameValueCollection GetHeaderMap()
        {
            return new NameValueCollection(_headers);
        }

        public void SetHeaderMap(NameValueCollection headers)
        {
            _headers = new NameValueCollection(headers);
        }
    }

    public sealed class CefPostData
    {
        private readonly List<CefPostDataElement> _elements = new List<CefPostDataElement>();

        private CefPostData()
        {
        }

        public static CefPostData Create()
        {
            return new CefPostData();
        }

        public void Add(CefPostDataElement element)
        {
            _elements.Add(element);
        }

        public CefPostDataElement[] GetElements()
        {
            return _elements.ToArray();
        }
    }

    public sealed class CefPostDataElement
    {
        private byte[] _bytes = new byte[0];

        private CefPostDataElement()
        {
        }

        public static CefPostDataElement Create()
        {
            return new CefPostDataElement();
        }

        public void SetToBytes(byte[] bytes)
        {
            _bytes = (byte[])bytes.Clone();
        }

        public byte[] GetBytes()
        {
            return (byte[])_bytes.Clone();
        }
    }
}
