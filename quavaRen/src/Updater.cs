/*
 * Checks a web-hosted XML manifest for a newer program version and offers to open its download
 * address. CheckUpdates starts DoUpdate on a new thread when forced or when the last check is over
 * eight days old. HasUpdate downloads and deserializes the manifest, follows its locale-specific
 * next-manifest address, and records the available version and file address. If the user agrees,
 * FetchUpdate opens that address.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Globalization;
using System.IO;

namespace quavaRen
{
    /// <summary>
    /// Check webserver for new program version.
    /// </summary>
    public class Updater
    {
        private int _currentVersion;
        private int _availableVersion;
        private string _fileUrl;
        private string _manifestUrl;

        public event Action<string> UpdaterLog;
        private void OnLog(string message)
        {
            // Copying the delegate first keeps a handler removed on another thread from causing a
            // null invocation.
            Action<string> ul = UpdaterLog;
            if (ul != null)
                ul(message);
        }

        public event Action<string> NewManifestUrl;

        private string _localeName;
        private DateTime _lastCheckDate;

        public Updater(string manifestUrl, DateTime lastCheckDate, string localeName)
        {
            _manifestUrl = manifestUrl;
            _lastCheckDate = lastCheckDate;
            _localeName = localeName;
            // This runs before any caller can subscribe to UpdaterLog, so its log messages reach
            // no handler.
            GetCurrentVersion(Assembly.GetEntryAssembly());
        }

        public string ManifestUrl
        {
            get { return _manifestUrl; }
            set { _manifestUrl = value; }
        }

        public void CheckUpdates(bool force)
        {
            // The check date is never updated here. With a last check on the 1st, on the 9th 1st+8
            // = 9th is not earlier than today, so nothing runs; on the 10th a check starts.
            if ((_lastCheckDate.AddDays(8) < DateTime.Today) || force)
            {
                // The download and the message box run off the caller's thread, so a slow server
                // does not block it.
                ThreadStart ts = new ThreadStart(DoUpdate);
                Thread t = new Thread(ts);
                t.Start();
            }
        }

        /// <summary>
        /// Check for program updates.
        /// </summary>
        private void DoUpdate()
        {
            OnLog("DoUpdate");
            if (HasUpdate())
            {
                GuiStrings.Culture = CultureInfo.CurrentCulture;
                string msg = string.Format(GuiStrings.UpdateAvailable, Application.ProductName, Environment.NewLine);

                if (MessageBox.Show(msg, "Update", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    FetchUpdate();
                }
            }
        }

        /// <summary>
        /// Check for updates.
        /// </summary>
        /// <returns>true if there is a new version</returns>
        private bool HasUpdate()
        {
            OnLog("HasUpdate");
            if (_manifestUrl == null || _manifestUrl == "")
                return false;
            
            WebClient client = new WebClient();
            try
            {
                // The suffix is stored back into the field, so the comparison below sees the
                // address with .xml.
                if (!_manifestUrl.EndsWith(".xml"))
                    _manifestUrl += ".xml";
                
                string manifest = client.DownloadString(_manifestUrl);
                
                // If deserialization fails, mf is null and the next line throws, which the catch
                // turns into false.
                ManifestData mf = getManifest(manifest);
                string url = mf.GetNextManifestUrl(_localeName);
                // An empty result, when no locale or default entry matches, also replaces the
                // address and stops later checks at the empty test above.
                if (url != _manifestUrl)
                {
                    _manifestUrl = url;
                    if (NewManifestUrl != null)
                        NewManifestUrl(_manifestUrl);
                }
                _availableVersion = mf.AvailableVersion;
                _fileUrl = mf.GetNextDownloadUrl(_localeName);

                return _currentVersion < _availableVersion;
            }
            catch (Exception ex)
            {
                OnLog("Trying to fetch version manifest." + ex.ToString());
                return false; // Something is wrong
            }
            finally
            {
                client.Dispose();
            }
        }
        
        private ManifestData getManifest(string manifestData)
        {
            ManifestData mf = null; 
            try
            {
                StringReader sr = new StringReader(manifestData);
                XmlSerializer xml = new XmlSerializer(typeof(ManifestData));
                mf = xml.Deserialize(sr) as ManifestData;
            }
            catch {}

            return mf;
        }

        private void GetCurrentVersion(Assembly callingAssembly)
        {
            OnLog("GetCurrentVersion");
            _currentVersion = callingAssembly.GetName().Version.Major * 1000; // Major
            _currentVersion += callingAssembly.GetName().Version.Minor * 10; // Minor
            _currentVersion += callingAssembly.GetName().Version.Revision;   // Revision
            OnLog("GetCurrentVersion=" + _currentVersion.ToString());
        }

        private void FetchUpdate()
        {
            OnLog("FetchUpdate from " + _fileUrl);
            Uri downloadUri;
            // Only absolute http or https addresses reach Process.Start; an empty address from an
            // unmatched manifest stops here.
            if (!Uri.TryCreate(_fileUrl, UriKind.Absolute, out downloadUri)
                || (downloadUri.Scheme != Uri.UriSchemeHttp && downloadUri.Scheme != Uri.UriSchemeHttps))
            {
                OnLog("FetchUpdate: download url is not an http or https address.");
                return;
            }
            Process.Start(downloadUri.AbsoluteUri);
        }
    }
}
