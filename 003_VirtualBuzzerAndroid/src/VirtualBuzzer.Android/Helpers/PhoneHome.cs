using System;
using System.Net;
using System.ComponentModel;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Threading;

namespace VirtualBuzzer.Android.Helper
{
    /// <summary>
    /// Checks a remote XML feed for a newer app version and raises NewVersionAvailableEvent when
    /// one is found.
    /// </summary>
    internal class PhoneHome
    {
        public delegate void NewVersionAvailableDelegate(Version version, string message, string releaseNotes);
        public event NewVersionAvailableDelegate NewVersionAvailableEvent;

        public string Url { get; set; }
        public string ReleaseNotes { get; set; }
        public string Message { get; set; }
        public Version Version { get; set; }
        public DateTime Date { get; set; }
        public string UICulture { get; set; }

        public PhoneHome()
        {
            Url = string.Empty;
            Message = string.Empty;
            Version = null;
            UICulture = Thread.CurrentThread.CurrentUICulture.Name;
        }

        /// <summary>
        /// DoWork runs on a pool thread, so NewVersionAvailableEvent handlers must switch to the UI
        /// thread themselves.
        /// </summary>
        public void CheckAsync()
        {
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += BackgroundLoaderDoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundLoaderCompleted;
            backgroundWorker.RunWorkerAsync();
        }

        private void BackgroundLoaderDoWork(object sender, DoWorkEventArgs e)
        {
            // If the feed had no version element, Version stays null and CompareTo(null) returns
            // 1, so no event fires.
            if (GetVersion() && Xamarin.Essentials.AppInfo.Version.CompareTo(Version) < 0 && NewVersionAvailableEvent is not null)
            {
                NewVersionAvailableEvent(Version, Message, ReleaseNotes);
            }
        }

        private void BackgroundLoaderCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Nothing to do.
        }

        /// <summary>
        /// The writer is not disposed because that would also close the returned stream; Position
        /// is reset so reading starts at the first byte.
        /// </summary>
        private Stream StreamFromString(string s)
        {
            var stream = new MemoryStream();
            var sw = new StreamWriter(stream);
            sw.Write(s);
            sw.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Get version from the website, correct for 404 and other reachability issues.
        /// </summary>
        /// <returns>Return true if the version is available, or false if it is not.</returns>
        public bool GetVersion()
        {
            try
            {
                // Create a random number so we're not serving from cache.
                var random = new Random(Environment.TickCount);

                // Contact website to get latest version number.
                var baseUrl = $"https://updates.example/installer/smartbuzzer.xml?v={random.Next(10000)}";

                using var webClient = new WebClient();

                var uri = new UriBuilder(baseUrl).Uri;

                var xml = webClient.DownloadString(uri);

                // Use an XML reader to parse the result.
                var reader = new XmlTextReader(StreamFromString(xml)) { XmlResolver = null };
                // Skips the declaration and whitespace so the root element can be checked.
                reader.MoveToContent();

                // Web site has responded, let's parse the version.
                var nodeName = "";
                // Any other root name still returns true, with the properties left unchanged.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "smartbuzzer")
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element) // The node is an element.
                        {
                            // Text is assigned to the most recent start tag, including nested
                            // elements.
                            nodeName = reader.Name;
                        }
                        else if ((reader.NodeType == XmlNodeType.Text) && (reader.HasValue)) // The node is text.
                        {
                            switch (nodeName)
                            {
                                case "version": // This text contains the version.
                                    // Malformed version text throws, which the catch turns into
                                    // false.
                                    Version = new Version(reader.Value);
                                    break;
                                case "url": // This text contains the URL.
                                    Url = reader.Value;
                                    break;
                                case "releasenotes": // This text contains the releasenotes.
                                    ReleaseNotes = reader.Value;
                                    break;
                                case "message": // This text contains a custom message that will be shown with the new version.
                                    Message = reader.Value;
                                    break;
                                case "date": // This text contains the date.
                                    var cultureInfo = new CultureInfo("nl-NL", true);
                                    // The text is parsed day before month and the time part is
                                    // dropped.
                                    Date = DateTime.Parse(reader.Value, cultureInfo).Date;
                                    break;
                            }
                        }
                    }
                }

                reader.Close();

                // Also true when no version element was present.
                return true;
            }
            catch
            {
                // Network, HTTP, XML and parse failures all end up as false.
                return false;
            }
        }
    }
}
