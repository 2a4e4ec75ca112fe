using Microsoft.Win32;

namespace Elvilia.Office.Addin
{
    /// <summary>
    /// The user's default web browser, as Windows records the choice for http links, for the
    /// start-up analytics event.
    /// </summary>
    public class BrowserInformation
    {
        private const string UserChoiceKey = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";

        /// <summary>
        /// The registered name of the browser, e.g. "ChromeHTML" or "IE.HTTP".
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The default browser, or null when no choice is recorded.
        /// </summary>
        public static BrowserInformation GetDefault()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(UserChoiceKey))
            {
                var progId = key == null ? null : key.GetValue("ProgId") as string;
                return string.IsNullOrEmpty(progId) ? null : new BrowserInformation { Name = progId };
            }
        }
    }
}
