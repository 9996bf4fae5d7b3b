/*
 * Exercises UpdateLogic and WebDownloader against a local TestServer, running real HTTP requests
 * and downloads into the temp folder. xUnit creates a new instance for each test, so every test
 * gets its own server and UpdateLogic, and Dispose shuts the server down. The setup tests share
 * one temp file name, which is why they sit in one class. Waits for asynchronous events are
 * bounded by Timeout, so a stalled download fails the test instead of hanging it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace UpdaterLogic.Tests
{
    // One class, so that the tests sharing the setup file in the temp folder never run at the same time.
    public class UpdateLogicTests : IDisposable
    {
        /// <summary>
        /// LoadRemoteData's DownloadURL and WebDownloader both resolve to
        /// temp/updaterlogic-tests-setup.sh.
        /// </summary>
        private const string SetupName = "updaterlogic-tests-setup.sh";
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private readonly TestServer _server = new TestServer();
        private readonly UpdateLogic _logic = new UpdateLogic();

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// informationUrl is inserted verbatim as an XML fragment, so "" leaves the InformationURL
        /// element out entirely.
        /// </summary>
        private string UpdateFile(string version, string informationUrl)
        {
            return "<UpdateData>" +
                   $"<Version>{version}</Version>" +
                   $"<DownloadURL>{_server.BaseUrl}{SetupName}</DownloadURL>" +
                   informationUrl +
                   "</UpdateData>";
        }

        /// <summary>
        /// The handler is attached before DownloadFile so the completion cannot be missed; a failed
        /// download comes back in the result's Error rather than as an exception.
        /// </summary>
        private static AsyncCompletedEventArgs Download(WebDownloader downloader)
        {
            TaskCompletionSource<AsyncCompletedEventArgs> completed = new TaskCompletionSource<AsyncCompletedEventArgs>();
            downloader.Client.DownloadFileCompleted += (sender, e) => completed.TrySetResult(e);
            downloader.DownloadFile();
            Assert.True(completed.Task.Wait(Timeout));
            return completed.Task.Result;
        }

        [Fact]
        public void LoadRemoteData_ReadsTheUpdateFile()
        {
            _server.Add("update.xml", UpdateFile("2.1.0", "<InformationURL>http://127.0.0.1/news.html</InformationURL>"));
            _server.Add("bare.xml", UpdateFile("2.1.0", ""));

            RemoteUpdateData remoteData = _logic.LoadRemoteData(_server.BaseUrl + "update.xml");
            RemoteUpdateData bare = _logic.LoadRemoteData(_server.BaseUrl + "bare.xml");

            Assert.True(remoteData.IsValid);
            Assert.Equal("2.1.0", remoteData.GetVersionString());
            Assert.Equal(_server.BaseUrl + SetupName, remoteData.DownloadURL);
            Assert.Equal("http://127.0.0.1/news.html", remoteData.InformationURL);
            Assert.Equal("", bare.InformationURL);
        }

        [Fact]
        public void LoadRemoteData_RejectsBadFilesAndThrowsOnAFailedRequest()
        {
            // The root element is never closed, so parsing throws XmlException and LoadRemoteData
            // returns invalid data.
            _server.Add("broken.xml", "<UpdateData><Version>2.1.0</Version>");
            _server.Add("noversion.xml", UpdateFile("two", ""));

            Assert.False(_logic.LoadRemoteData(_server.BaseUrl + "broken.xml").IsValid);
            Assert.False(_logic.LoadRemoteData(_server.BaseUrl + "noversion.xml").IsValid);
            // The server answers 404, which DownloadString raises as WebException.
            Assert.Throws<WebException>(() => _logic.LoadRemoteData(_server.BaseUrl + "missing.xml"));
        }

        [Fact]
        public void UpdateNeeded_OnlyForANewerRemoteVersion()
        {
            UpdaterData data = new UpdaterData { Version = new Version(2, 0, 9) };

            Assert.True(_logic.UpdateNeeded(data, new RemoteUpdateData { Version = new Version(3, 0, 0) }));
            Assert.True(_logic.UpdateNeeded(data, new RemoteUpdateData { Version = new Version(2, 1, 0) }));
            // 2.0.10 beats 2.0.9 because components compare numerically, not as text.
            Assert.True(_logic.UpdateNeeded(data, new RemoteUpdateData { Version = new Version(2, 0, 10) }));
            Assert.False(_logic.UpdateNeeded(data, new RemoteUpdateData { Version = new Version(2, 0, 9) }));
            Assert.False(_logic.UpdateNeeded(data, new RemoteUpdateData { Version = new Version(1, 9, 12) }));
            // A RemoteUpdateData with no Version is invalid, so no update is needed.
            Assert.False(_logic.UpdateNeeded(data, new RemoteUpdateData()));
        }

        [Fact]
        public void WebDownloader_ReportsProgressAndCompletes()
        {
            // The content is plain ASCII, so its length in characters equals the byte counts the
            // assertions compare with.
            string setup = new string('x', 200000);
            _server.Add(SetupName, setup);
            long received = 0;
            long total = 0;
            WebDownloader downloader = new WebDownloader(_server.BaseUrl + SetupName);
            downloader.Client.DownloadProgressChanged += (sender, e) =>
            {
                Interlocked.Exchange(ref total, e.TotalBytesToReceive);
                // Progress can be reported from another thread, so the values are written
                // atomically and received only grows.
                Interlocked.Exchange(ref received, Math.Max(received, e.BytesReceived));
            };

            AsyncCompletedEventArgs result = Download(downloader);

            Assert.Null(result.Error);
            Assert.Equal(setup, File.ReadAllText(Path.Combine(Path.GetTempPath(), SetupName)));
            // This waits up to Timeout for the full byte count to be reported instead of reading
            // it once right after completion.
            Assert.True(SpinWait.SpinUntil(() => Interlocked.Read(ref received) == setup.Length, Timeout));
            // The total equals the length because the server sends a Content-Length.
            Assert.Equal(setup.Length, Interlocked.Read(ref total));
        }

        [Fact]
        public void WebDownloader_CompletesWithTheErrorOfAFailedDownload()
        {
            AsyncCompletedEventArgs result = Download(new WebDownloader(_server.BaseUrl + "missing.exe"));

            WebException error = Assert.IsType<WebException>(result.Error);
            // The server's 404 reaches the caller through the WebException's response.
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse) error.Response).StatusCode);
        }

        [Fact]
        [UnsupportedOSPlatform("windows")]
        public void StartUpdateSetup_RunsTheDownloadedSetup()
        {
            string mark = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            _server.Add("update.xml", UpdateFile("2.1.0", ""));
            // The script writes a uniquely named mark file, whose appearance proves that the setup
            // really ran.
            _server.Add(SetupName, $"#!/bin/sh\necho started > '{mark}'\n");

            // This call also stores the download URL that StartUpdateSetup uses later.
            RemoteUpdateData remoteData = _logic.LoadRemoteData(_server.BaseUrl + "update.xml");
            Assert.Null(Download(new WebDownloader(remoteData.DownloadURL)).Error);
            string setup = Path.Combine(Path.GetTempPath(), SetupName);
            // The downloaded file has no execute permission, and Process.Start needs one to run
            // the script directly.
            File.SetUnixFileMode(setup, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            _logic.StartUpdateSetup();

            // The started process runs on its own, so the test polls for the mark rather than
            // checking it once.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(mark), Timeout));
            File.Delete(mark);
        }
    }
}
