/*
 * Downloads a URL's file asynchronously into the temp folder under the URL's own file name;
 * subscribe to Client's events before calling DownloadFile, which returns at once.
 */
using System;
using System.IO;
using System.Net;

namespace UpdaterLogic
{
    public class WebDownloader
    {
        private readonly string _url;

        public WebDownloader(string url)
        {
            _url = url;
        }

        public WebClient Client { get; } = new WebClient();

        public void DownloadFile()
        {
            Client.DownloadFileAsync(new Uri(_url), GetTargetPath(_url));
        }

        internal static string GetTargetPath(string url)
        {
            return Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
        }
    }
}
