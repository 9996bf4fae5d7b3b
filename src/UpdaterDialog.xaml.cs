/*
 * Shows the installed and available versions, then downloads and launches an update setup
 * according to flags on the updater data. The constructor fills the labels from local data only. A
 * one-shot 300 ms dispatcher timer then calls StartUpdate, so the remote load runs after the
 * dialog's message loop starts. RunUpdate attaches progress and completion handlers to the
 * downloader's client. The running flag set there decides whether closing must ask for
 * confirmation and cancel the download.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using UpdaterLogic;
using UpdaterWpf.Properties;

namespace UpdaterWpf
{
    public partial class UpdaterDialog
    {
        private readonly UpdateLogic _logic = new UpdateLogic();
        /// <summary>
        /// True from RunUpdate until the download completes; while set, closing the dialog asks for
        /// confirmation.
        /// </summary>
        private bool _runningUpdate;
        private WebDownloader _downloader;
        private readonly UpdaterData _data;
        private RemoteUpdateData _remoteData;
        public UpdaterDialog(UpdaterData data)
        {
            InitializeComponent();

            _data = data;
            // Gives UpdateUi a remote record to read before StartUpdate has loaded one.
            _remoteData = new RemoteUpdateData();
            UpdateUi();

            var timer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 0, 300)
            };
            timer.Tick += (sender, args) =>
            {
                try
                {
                    // Stopped first so the tick runs once; if StartUpdate throws, the error either
                    // closes the dialog under AutoClose or is shown in a message box.
                    timer.Stop();
                    StartUpdate();
                }
                catch (Exception ex)
                {
                    if (_data.AutoClose)
                    {
                        Close();
                    }
                    else
                    {
                        MessageBox.Show(ex.Message);
                    }
                }

            } ;
            timer.Start();
        }

        private void StartUpdate()
        {
            _remoteData = _logic.LoadRemoteData(_data.UpdateURL);
            // Invalid remote data leaves the dialog open in the state set by the constructor, even
            // under AutoClose.
            if (!_remoteData.IsValid)
                return;

            UpdateUi();

            // Without AutoUpdate, the buttons made visible by UpdateUi let the user call RunUpdate
            // instead.
            if (_logic.UpdateNeeded(_data, _remoteData))
            {
                if (_data.AutoUpdate)
                    RunUpdate();
            }
            else
            {
                if (_data.AutoClose)
                    Close();
            }
        }

        private void RunUpdate()
        {
            // Disabling both buttons keeps a second RunUpdate from starting while this download
            // runs.
            ButtonStartUpdate.IsEnabled = false;
            ButtonUpdateLater.IsEnabled = false;
            _runningUpdate = true;
            _downloader = new WebDownloader(_remoteData.DownloadURL);
            _downloader.Client.DownloadProgressChanged += Client_DownloadProgressChanged;
            _downloader.Client.DownloadFileCompleted += Client_DownloadFileCompleted;
            _downloader.DownloadFile();
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // Cleared first so the Close calls below do not trigger the cancel confirmation in
                // UpdaterDialog_OnClosing.
                _runningUpdate = false;
                if (e.Error == null)
                {
                    _logic.StartUpdateSetup();
                    if (_data.TerminateApplicationOnUpdate)
                        Application.Current.Shutdown();
                    else
                        Close();
                }
                else
                {
                    if (_data.AutoClose)
                    {
                        Close();
                    }
                    else
                    {
                        ShowError(Properties.Resources.DownloadFailed);
                    }
                }
            }
            catch (Exception ex)
            {
                if (_data.AutoClose)
                {
                    Close();
                }
                else
                {
                    ShowError(ex.Message);
                }
            }
        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double bytesIn = e.BytesReceived;
            double totalBytes = e.TotalBytesToReceive;
            // A server that sends no length reports a total of -1; returning here avoids dividing
            // by it, and the bar stays where it is.
            if (totalBytes <= 0)
                return;
            // For example, 1,500 of 4,000 bytes gives 37.5, shown as 37.
            double percentage = bytesIn / totalBytes * 100;
            ProgressBar.Value = Math.Truncate(percentage);
        }

        private void UpdateUi()
        {
            LabelTitle.Text = _data.AppTitle;
            LabelInstalledVersion.Text = _data.GetVersionString();

            // An empty UpdaterTitle keeps the current window title.
            if (_data.UpdaterTitle != "")
                Title = _data.UpdaterTitle;

            if (_remoteData.IsValid)
            {
                LabelAvailableVersion.Visibility = Visibility.Visible;
                LabelAvailableText.Visibility = Visibility.Visible;
                LabelAvailableVersion.Text = _remoteData.GetVersionString();

                // A needed update turns the version red and shows the information link only when
                // the remote record has a URL.
                if (_logic.UpdateNeeded(_data, _remoteData))
                {
                    LabelAvailableVersion.Foreground = Brushes.Red;

                    if (_remoteData.InformationURL != "")
                    {
                        LinkLabelUpdateInformation.Visibility = Visibility.Visible;
                    }

                    // The buttons and the new-version prompt appear only for manual updates; with
                    // AutoUpdate, StartUpdate starts the download straight away.
                    if (!_data.AutoUpdate)
                    {
                        ButtonStartUpdate.Visibility = Visibility.Visible;
                        ButtonUpdateLater.Visibility = Visibility.Visible;
                        ShowMessage(Properties.Resources.NewVersionAvailable);
                    }

                }
                else
                {
                    ShowMessage(Properties.Resources.LatestVersionInstalled);
                }
            }
            else
            {
                LabelAvailableVersion.Visibility = Visibility.Hidden;
                LabelAvailableText.Visibility = Visibility.Hidden;
            }
        }

        private void ShowError(string err)
        {
            LabelMessage.Visibility = Visibility.Visible;
            LabelMessage.Text = err;
            LabelMessage.Foreground = Brushes.Red;
        }

        private void ShowMessage(string msg)
        {
            LabelMessage.Visibility = Visibility.Visible;
            LabelMessage.Text = msg;
            LabelMessage.Foreground = Brushes.Black;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the remote information URL through the shell, so its default handler is used.
            Process.Start(_remoteData.InformationURL);
        }

        private void ButtonStartUpdate_OnClick(object sender, RoutedEventArgs e)
        {
            RunUpdate();
        }

        private void ButtonUpdateLater_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void UpdaterDialog_OnClosing(object sender, CancelEventArgs e)
        {
            // Closing goes ahead without asking when no download is running.
            if (!_runningUpdate)
                return;

            var result = MessageBox.Show(Properties.Resources.UpdateInProgress, Properties.Resources.Confirmation,
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
            {
                e.Cancel = true;
                return;
            }

            // Confirming lets the window close and cancels the download in progress.
            _downloader?.Client.CancelAsync();
        }
    }
}
