// Stand-in for the PubNub C# SDK, which is not served here: the error handed to a subscriber's error callback.
namespace PubNubMessaging.Core
{
    public class PubnubClientError
    {
        /// <summary>The HTTP status of the failed call; 0 when no answer came (network failure).</summary>
        public int StatusCode { get; set; }

        /// <summary>Critical when the server cannot be reached, Warn for an error answer, Info for a bad message.</summary>
        public PubnubErrorSeverity Severity { get; set; }

        public string Message { get; set; }

        public PubnubMessageSource MessageSource { get; set; }

        public string Channel { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1} ({2}, {3}) on {4}", StatusCode, Message, Severity, MessageSource, Channel);
        }
    }
}
