/*
 * Shows the available and current version with the change log and downloads a new installer on
 * request. UpdateCommand starts an asynchronous WebClient download into a temp file while a
 * one-second timer thread computes speed and pushes progress to the UI through the Dispatcher. The
 * completion handler closes the dialog after a cancel, retries on a network error or a failed MD5
 * check, and otherwise renames the file to a fixed installer name and launches it. ParentDialog
 * must be set before any command runs, since cancel, completion and retry all close through it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using IxveTor.UI;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace IxveTor
{
    /// <summary>
    /// Interaction logic for UpdateForm.xaml
    /// </summary>
    public partial class UpdateForm : UserControl
    {
        public AvalonDialog ParentDialog
        {
            get;
            set;
        }

        /// <summary>
        /// When true the cancel command is disabled, and giving up after the retries shuts the
        /// application down.
        /// </summary>
        public bool ForceUpdate
        {
            get;
            set;
        }

        public ICommand UpdateCommand
        {
            get;
            private set;
        }

        public ICommand CancelCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Written by progress events and read by the timer thread for speed and display.
        /// </summary>
        private long receivedBytes;

        private long totalBytes;

        private double speed;

        private string localTempPath;

        private bool isDownloading;

        private WebClient webClient;

        /// <summary>
        /// StartDownload creates a timer and shows the panel only while this is null, so a retry
        /// after a network error reuses the running timer.
        /// </summary>
        private Timer startTimer;

        private DateTime startTime;

        /// <summary>
        /// Counts retries over the form's lifetime; it is never reset.
        /// </summary>
        private int retryCount;

        private string status;

        public UpdateForm()
        {
            // A non-zero starting total means the first progress ticks show zero received of one
            // byte instead of dividing by zero.
            this.totalBytes = 1L;
            this.InitializeComponent();
            this.PanelDownload.Visibility = System.Windows.Visibility.Hidden;
            this.LabelAvailableVersion.Content = string.Format("{0} {1}", ResourceStringHelper.GetResourceString("AvailableVersion"), UpdateHelper.LatestVersion);
            this.LabelCurrentVersion.Content = string.Format("{0} {1}", ResourceStringHelper.GetResourceString("CurrentVersion"), UpdateHelper.CurrentVersion);
            this.LabelChangeLog.Content = ResourceStringHelper.GetResourceString("ChangeLog") + ":";
            this.TextChangeLog.Text = UpdateHelper.ChangeLog;
            this.UpdateCommand = new RelayCommand(delegate(object o)
            {
                this.StartDownload();
            }, (object o) => !this.isDownloading);
            this.CancelCommand = new RelayCommand(delegate(object o)
            {
                this.CancelDownload();
            }, (object o) => !this.ForceUpdate);
        }

        /// <summary>
        /// Deletes the previous attempt's temp file, creates a new one and resets the clock used
        /// for speed.
        /// </summary>
        private void StartDownload()
        {
            this.LabelDownload.Content = ResourceStringHelper.GetResourceString("Downloading") + "...";
            if (this.localTempPath != null)
            {
                File.Delete(this.localTempPath);
            }
            this.localTempPath = Path.GetTempFileName();
            this.startTime = DateTime.Now;
            this.status = ResourceStringHelper.GetResourceString("Downloading");
            if (this.startTimer == null)
            {
                this.PanelDownload.Visibility = System.Windows.Visibility.Visible;
                this.startTimer = new Timer(new TimerCallback(this.StartTimerOnTick), null, 0, 1000);
            }
            this.DownloadFile(UpdateHelper.RemoteInstallerUrl, this.localTempPath);
        }

        private void CancelDownload()
        {
            // During a download only a Yes answer cancels; the dialog then closes from the
            // Cancelled branch of OnDownloadFileCompleted.
            if (this.isDownloading)
            {
                if (AvalonDialog.ShowMessage(ResourceStringHelper.GetResourceString("CancelDownload"), System.Windows.Application.Current.MainWindow.Title, MessageBoxButton.YesNoCancel, this.ParentDialog) == MessageBoxResult.Yes)
                {
                    this.webClient.CancelAsync();
                    return;
                }
            }
            else
            {
                this.ParentDialog.CloseCommand.Execute(MessageBoxResult.Yes);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every second; speed is average bytes per second since
        /// startTime, using raw bytes in the first second, e.g. 3,000,000 bytes after 2 s gives
        /// 1,500,000 B/s.
        /// </summary>
        private void StartTimerOnTick(object sender)
        {
            TimeSpan timeSpan = DateTime.Now - this.startTime;
            this.speed = (timeSpan.TotalSeconds < 1) ? this.receivedBytes : (this.receivedBytes / timeSpan.TotalSeconds);
            base.Dispatcher.Invoke(delegate
            {
                this.LabelDownload.Content = string.Format("{0}: {1} / {2} {3}", this.status, this.receivedBytes, this.totalBytes, this.GetSpeedStr());
                // Integer arithmetic gives the percentage, e.g. 512 of 2048 bytes gives 25; a
                // total that is not positive shows 0.
                this.ProgressDownload.Value = this.totalBytes > 0 ? this.receivedBytes * 100L / this.totalBytes : 0.0;
            });
        }

        private void DownloadFile(string remotePath, string localPath)
        {
            // Each attempt disposes the previous client and registers its handlers on a new one.
            this.webClient?.Dispose();
            this.webClient = new WebClient();
            this.webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.OnDownloadProgressChanged);
            this.webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(this.OnDownloadFileCompleted);
            this.webClient.DownloadFileAsync(new Uri(remotePath), localPath);
            this.isDownloading = true;
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.receivedBytes = e.BytesReceived;
            this.totalBytes = e.TotalBytesToReceive;
        }

        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A cancel stops the timer, deletes the partial file and closes the dialog with Yes.
            if (e.Cancelled)
            {
                this.startTimer.Dispose();
                File.Delete(this.localTempPath);
                base.Dispatcher.Invoke(delegate
                {
                    this.ParentDialog.CloseCommand.Execute(MessageBoxResult.Yes);
                });
                return;
            }
            // Only a WebException retries, with the timer still running; any other error falls
            // through to the MD5 check.
            if (e.Error is WebException)
            {
                base.Dispatcher.Invoke(delegate
                {
                    AvalonDialog.ShowResourceMessage("DownloadError");
                });
                this.PerformRetry();
                return;
            }
            this.startTimer.Dispose();
            this.startTimer = null;
            this.isDownloading = false;
            Thread.Sleep(1000);
            if (!UpdateHelper.VerifyFileMD5(this.localTempPath))
            {
                base.Dispatcher.Invoke(delegate
                {
                    AvalonDialog.ShowResourceMessage("MD5CheckFailed");
                });
                this.PerformRetry();
                return;
            }
            base.Dispatcher.Invoke(delegate
            {
                this.LabelDownload.Content = string.Format("{0}: {1} / {2}", this.status, this.totalBytes, this.totalBytes);
                this.ProgressDownload.Value = 100.0;
            });
            // The installer goes to the temp folder under a fixed name; an existing file there is
            // deleted first because File.Move fails when the target exists.
            string installerPath = Path.Combine(Path.GetDirectoryName(this.localTempPath), "IxveTorInstaller.exe");
            try
            {
                File.Delete(installerPath);
                File.Move(this.localTempPath, installerPath);
                base.Dispatcher.Invoke(delegate
                {
                    AvalonDialog.ShowResourceMessage("DownloadComplete");
                });
                System.Diagnostics.Process.Start(installerPath);
                base.Dispatcher.Invoke(delegate
                {
                    // Closing with No marks a launched installer, unlike cancel and give-up, which
                    // close with Yes.
                    this.ParentDialog.CloseCommand.Execute(MessageBoxResult.No);
                });
            }
            catch (Exception ex)
            {
                DebugHelper.WriteException(ex, "Execute installer error.");
                base.Dispatcher.Invoke(delegate
                {
                    AvalonDialog.ShowResourceMessage("DownloadManual");
                });
            }
        }

        /// <summary>
        /// Retries 1 to 3 restart the download; the fourth failure gives up, deletes the temp file,
        /// opens a download web page, shuts the app down when ForceUpdate is set and otherwise
        /// closes the dialog.
        /// </summary>
        private void PerformRetry()
        {
            this.retryCount++;
            this.status = string.Format("{0} {1}", ResourceStringHelper.GetResourceString("Retry"), this.retryCount);
            if (this.retryCount <= 3)
            {
                this.StartDownload();
                return;
            }
            this.startTimer?.Dispose();
            File.Delete(this.localTempPath);
            base.Dispatcher.Invoke(delegate
            {
                AvalonDialog.ShowResourceMessage("DownloadManual");
            });
            System.Diagnostics.Process.Start("https://www.recorder.example/screen-recorder.html");
            if (this.ForceUpdate)
            {
                System.Windows.Application.Current.Shutdown();
            }
            base.Dispatcher.Invoke(delegate
            {
                this.ParentDialog.CloseCommand.Execute(MessageBoxResult.Yes);
            });
        }

        /// <summary>
        /// Thresholds are decimal but divisors binary, e.g. 1,500,000 B/s shows as 1.43 MB/s and
        /// 2,000 B/s as 1.95 KB/s.
        /// </summary>
        private string GetSpeedStr()
        {
            if (this.speed > 1000000.0)
            {
                return (this.speed / 1048576.0).ToString("F2") + " MB/s";
            }
            if (this.speed > 1000.0)
            {
                return (this.speed / 1024.0).ToString("F2") + " KB/s";
            }
            return this.speed.ToString("F2") + " B/s";
        }
    }
}
