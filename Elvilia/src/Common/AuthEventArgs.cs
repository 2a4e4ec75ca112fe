using System;
using System.Collections.Specialized;

namespace Elvilia.Common
{
    /// <summary>
    /// Carries the values a sign-in page hands back, e.g. the tokens of its address fragment.
    /// </summary>
    public class AuthEventArgs : EventArgs
    {
        public NameValueCollection SuccessTokens { get; set; }
    }
}
