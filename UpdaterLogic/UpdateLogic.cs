/*
 * Fetches and reads the remote update file, decides whether its version is newer than the
 * installed one, and starts the downloaded setup. LoadRemoteData must run first: it remembers the
 * download URL that StartUpdateSetup later turns into the temp file path where WebDownloader saves
 * the setup. A network failure propagates as an exception, while unreadable XML yields invalid
 * data instead.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace UpdaterLogic
{
    public class UpdateLogic
    {
        private string _downloadUrl = "";

        public RemoteUpdateData LoadRemoteData(string url)
        {
            string text;
            using (WebClient client = new WebClient())
            {
                text = client.DownloadString(url);
            }

            XElement root;
            try
            {
                root = XDocument.Parse(text).Root;
            }
            catch (XmlException)
            {
                // An empty RemoteUpdateData has no Version, so IsValid is false; the previously
                // remembered download URL is kept.
                return new RemoteUpdateData();
            }

            RemoteUpdateData remoteData = new RemoteUpdateData
            {
                DownloadURL = (string) root.Element("DownloadURL") ?? "",
                InformationURL = (string) root.Element("InformationURL") ?? ""
            };
            // A missing Version element or text such as "two" makes TryParse fail, leaving Version
            // null and the data invalid.
            if (Version.TryParse((string) root.Element("Version"), out Version version))
                remoteData.Version = version;

            _downloadUrl = remoteData.DownloadURL;
            return remoteData;
        }

        public bool UpdateNeeded(UpdaterData data, RemoteUpdateData remoteData)
        {
            // Versions compare component by component as numbers, so 2.0.10 is newer than 2.0.9;
            // invalid remote data never asks for an update.
            return remoteData.IsValid && remoteData.Version > data.Version;
        }

        public void StartUpdateSetup()
        {
            // With the initial empty URL, building the Uri throws, so this needs an earlier
            // successful LoadRemoteData and a finished download.
            Process.Start(WebDownloader.GetTargetPath(_downloadUrl));
        }
    }
}
