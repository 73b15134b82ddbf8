/*
 * Downloads a file from a URL into a local path and shows live progress, then closes itself when
 * the transfer ends. The constructor stores the address and target, Window_Loaded starts the
 * asynchronous download, and the WebClient events update the labels using a shared stopwatch. On
 * completion, IsCompleted records whether the file exists, so callers read it after the window
 * closes.
 */
using EventLoggerAndDebug;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace GallaFen
{
    public partial class DownloadWindow : Window
    {
        WebClient webClient;
        /// <summary>
        /// True only when the download was not cancelled and the target file exists when Completed
        /// runs.
        /// </summary>
        public bool IsCompleted;

        private string _urlAddress;
        private string _location;
        /// <summary>
        /// Started when the download begins and reset on completion; its elapsed time is the
        /// divisor for the speed label.
        /// </summary>
        Stopwatch sw = new Stopwatch();

        public DownloadWindow(string urlAddress, string location)
        {
            _urlAddress = urlAddress;
            _location = location;

            InitializeComponent();
            this.labelUrl.Content = this._urlAddress;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.DownloadFile(this._urlAddress, this._location);
        }

        private void DownloadFile(string urlAddress, string location)
        {
            using (webClient = new WebClient())
            {
                webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(Completed);
                webClient.DownloadProgressChanged += ProgressChanged;

                Uri uri = urlAddress.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || urlAddress.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? new Uri(urlAddress) : new Uri("http://" + urlAddress);

                sw.Start();

                try
                {
                    webClient.DownloadFileAsync(uri, location);
                }
                catch (Exception ex)
                {
                    // Only exceptions thrown while starting the request land here; later failures
                    // arrive through Completed.
                    MessageBoxWindow.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                }
            }
        }

        private void ProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // This is the average speed since the start: 2,097,152 bytes after 4 seconds shows
            // "512.00 kb/s".
            this.labelSpeed.Content = string.Format("{0} kb/s", (e.BytesReceived / 1024d / sw.Elapsed.TotalSeconds).ToString("0.00"));
            this.ProgressBar1.Value = e.ProgressPercentage;
            this.labelPerc.Content = e.ProgressPercentage.ToString() + "%";
            this.labelDownloaded.Content = string.Format("{0} MB's / {1} MB's",
                (e.BytesReceived / 1024d / 1024d).ToString("0.00"),
                (e.TotalBytesToReceive / 1024d / 1024d).ToString("0.00"));
        }

        private void Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            sw.Reset();

            if (e.Cancelled)
            {
                MessageBoxWindow.Show("Download has been canceled.", "", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            }
            else
            {
                // Failed but uncancelled downloads also reach this branch, so the file check alone
                // decides the result.
                this.IsCompleted = File.Exists(_location);
                this.Close();
            }
        }
    }
}
