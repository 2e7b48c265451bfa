using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Common.ApplicationTasks;

namespace Activation
{
    /// <summary>
    /// Checks the update feed of its source and downloads the update that it offers. Its events
    /// are raised off the UI thread. Where two callers name one event differently, both names
    /// stand for the same event.
    /// </summary>
    public class UpdateManager
    {
        private readonly string _productId;
        private readonly string _companyName;
        private readonly UpdateSettings _settings;
        private readonly UpdateSourceBase _source;
        private UpdateInfo _availableUpdate;
        private WebClient _download;

        public UpdateManager(string productId, string companyName, UpdateSettings settings, UpdateSourceBase source)
        {
            _productId = productId;
            _companyName = companyName;
            _settings = settings;
            _source = source;
        }

        #region Events

        /// <summary>
        /// A check starts reading the feed.
        /// </summary>
        public event Action UpdateDownloadStarted;

        public event Action<UpdateInfo> UpdateFound;

        public event Action<UpdateInfo> DownloadedNewUpdateInformation
        {
            add { UpdateFound += value; }
            remove { UpdateFound -= value; }
        }

        public event Action NoUpdatesFound;

        /// <summary>
        /// Raised with NoUpdatesFound. Its argument tells whether the check was started by
        /// another caller than CheckForUpdates; every check here comes from CheckForUpdates.
        /// </summary>
        public event Action<bool> NoUpdateAvailable;

        public event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;

        public event EventHandler DownloadCompleted;

        public event EventHandler Completed
        {
            add { DownloadCompleted += value; }
            remove { DownloadCompleted -= value; }
        }

        /// <summary>
        /// Whether the downloaded file is the one that the feed described.
        /// </summary>
        public event Action<bool> VerificationCompleted;

        public event Action<Exception, ErrorDetails> ErrorOccurred;

        public event Action<Exception, ErrorDetails> OtherError
        {
            add { ErrorOccurred += value; }
            remove { ErrorOccurred -= value; }
        }

        #endregion

        /// <summary>
        /// The feed that a check reads: the stable or the beta one, on the server that the
        /// settings name when they name one.
        /// </summary>
        private Uri FeedUri
        {
            get
            {
                var feed = new Uri(_settings.IsUpdateShiningBranch ? _source.BetaFeedUrl : _source.StableFeedUrl);
                return string.IsNullOrEmpty(_settings.FeedAddress) ? feed : new Uri(new Uri(_settings.FeedAddress), feed.PathAndQuery);
            }
        }

        public void CheckForUpdates()
        {
            Task.Run(() => Check());
        }

        private void Check()
        {
            UpdateDownloadStarted?.Invoke();

            UpdateInfo info;
            try
            {
                using (var client = new WebClient())
                {
                    string feed = client.DownloadString(FeedUri);
                    info = (UpdateInfo) new XmlSerializer(typeof(UpdateInfo)).Deserialize(new StringReader(feed));
                }
            }
            catch (WebException ex)
            {
                ErrorOccurred?.Invoke(ex, ErrorDetails.FailNoConnection);
                return;
            }
            catch (InvalidOperationException ex)
            {
                ErrorOccurred?.Invoke(ex, ErrorDetails.FailInvalidFeed);
                return;
            }

            if (!Version.TryParse(info.Version, out var version) || !_source.IsUpdateAvailable(version))
            {
                NoUpdatesFound?.Invoke();
                NoUpdateAvailable?.Invoke(false);
                return;
            }

            _availableUpdate = info;
            UpdateFound?.Invoke(info);
        }

        public void DoUpdate()
        {
            DownloadUpdate();
        }

        /// <summary>
        /// Downloads the update that the last check found into the temporary folder, reporting
        /// progress, then verifies it.
        /// </summary>
        public void DownloadUpdate()
        {
            UpdateInfo update = _availableUpdate;
            if (update == null)
            {
                ErrorOccurred?.Invoke(new InvalidOperationException("No update has been found to download."), ErrorDetails.FailDownloadError);
                return;
            }

            string folder = Path.Combine(Path.GetTempPath(), _companyName, _productId);
            Directory.CreateDirectory(folder);
            var downloadUri = new Uri(FeedUri, update.DownloadUrl);
            string file = Path.Combine(folder, Path.GetFileName(downloadUri.LocalPath));

            var client = new WebClient();
            client.DownloadProgressChanged += (sender, e) => DownloadProgressChanged?.Invoke(this, new DownloadProgressEventArgs(e.ProgressPercentage));
            client.DownloadFileCompleted += (sender, e) => OnDownloadFileCompleted(e, update, file);
            _download = client;
            client.DownloadFileAsync(downloadUri, file);
        }

        public void CancelUpdateDownload()
        {
            _download?.CancelAsync();
        }

        private void OnDownloadFileCompleted(AsyncCompletedEventArgs e, UpdateInfo update, string file)
        {
            _download = null;
            if (e.Cancelled)
            {
                return;
            }
            if (e.Error != null)
            {
                ErrorOccurred?.Invoke(e.Error, ErrorDetails.FailDownloadError);
                return;
            }

            DownloadCompleted?.Invoke(this, EventArgs.Empty);

            string hash;
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(file))
            {
                hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            }
            VerificationCompleted?.Invoke(string.Equals(hash, update.Sha256, StringComparison.OrdinalIgnoreCase));
        }
    }
}
