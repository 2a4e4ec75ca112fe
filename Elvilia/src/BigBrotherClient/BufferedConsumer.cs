using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using NLog;
using Elvilia.Config;
using Elvilia.Net;
using Elvilia.Net.Http;

namespace Elvilia.BigBrotherClient
{
    /// <summary>
    /// Buffers analytics events in the given stream, one JSON object a line, and sends them in
    /// batches to the analytics service. Events that cannot be sent stay in the stream, which
    /// outlives the process when it is a file, and go with the next batch.
    /// </summary>
    public class BufferedConsumer : IDisposable
    {
        private static readonly TimeSpan FlushInterval = TimeSpan.FromSeconds(30);

        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        private readonly Stream _stream;
        private readonly object _streamLock = new object();
        private readonly Timer _timer;

        public BufferedConsumer(Stream stream)
        {
            _stream = stream;
            _timer = new Timer(state => Flush(), null, FlushInterval, FlushInterval);
        }

        public static string EventsUrl
        {
            get { return UrlConfig.BigBrotherApi + "/events"; }
        }

        public void Enqueue(Dictionary<string, object> analyticsEvent)
        {
            var line = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(analyticsEvent) + "\n");
            lock (_streamLock)
            {
                _stream.Seek(0, SeekOrigin.End);
                _stream.Write(line, 0, line.Length);
                _stream.Flush();
            }
        }

        /// <summary>
        /// Sends every buffered event in one request and empties the buffer when the service took
        /// them. Returns whether the buffer is empty afterwards.
        /// </summary>
        public bool Flush()
        {
            lock (_streamLock)
            {
                try
                {
                    _stream.Seek(0, SeekOrigin.Begin);
                    string[] lines;
                    using (var reader = new StreamReader(_stream, Encoding.UTF8, false, 4096, true))
                        lines = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    if (lines.Length == 0)
                        return true;

                    using (var client = new AppClient(authenticated: false))
                    {
                        var response = client.PostAsync(EventsUrl, new JsonContent("[" + string.Join(",", lines) + "]")).Result;
                        if (!response.IsSuccessStatusCode)
                        {
                            Logger.Warn("Analytics upload returned status {0}; keeping {1} events", response.StatusCode, lines.Length);
                            return false;
                        }
                    }

                    _stream.SetLength(0);
                    _stream.Flush();
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Warn("Analytics upload failed; events kept for the next try", e);
                    return false;
                }
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
            Flush();
            _stream.Dispose();
        }
    }
}
