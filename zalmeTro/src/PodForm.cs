/*
 * Runs the main window over the shared feed data in Settings.Instance. Loading fills the item list
 * and starts an update check. Refresh reads every stored feed and saves its media items. Sync
 * downloads the marked items into the library, then copies library files to the player folder.
 * Each action ends by saving the settings and rebuilding the list from the table, so the list
 * follows the table and never the reverse. The work runs on the UI thread, so the status text is
 * repainted by hand before it starts.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using quavaRen;
using zalmeTro.Core;
using zalmeTro.Core.Feeds;

namespace zalmeTro
{
    /// <summary>
    /// The main window: the library's media items, with Refresh, Sync and Settings.
    /// </summary>
    internal class PodForm : BaseForm
    {
        /// <summary>
        /// Turns the MB limits in settings into bytes, so that a limit of 50 gives 52,428,800;
        /// being a long, it makes the product a long.
        /// </summary>
        private const long Megabyte = 1024 * 1024;
        private System.ComponentModel.IContainer components;
        private ListView lstItems;
        private Label lblStatus;
        private zalmeTro.Controls.FlatButton btnRefresh;
        private zalmeTro.Controls.FlatButton btnSync;
        private zalmeTro.Controls.FlatButton btnSettings;
        private ToolTip toolTip1;

        internal PodForm()
        {
            InitializeComponent();
            toolTip1.SetToolTip(btnRefresh, GuiStrings.Podform_Refresh);
            toolTip1.SetToolTip(btnSync, GuiStrings.Podform_Sync);
            toolTip1.SetToolTip(btnSettings, GuiStrings.Podform_MissingPlayerPath);
        }

        private void PodFormLoad(object sender, EventArgs e)
        {
            ShowMediaItems();
            CheckUpdates();
        }

        /// <summary>
        /// Checks for a new version when eight days have passed since the last check, and keeps
        /// the date of the check and a new manifest address in the program's settings.
        /// </summary>
        private void CheckUpdates()
        {
            Properties.Settings settings = Properties.Settings.Default;
            // Mono saves a setting that still holds its default value as empty; setting it keeps it.
            settings.ManifestURL = settings.ManifestURL;
            Updater updater = new Updater(settings.ManifestURL, settings.LastManifestCheck, GuiStrings.Culture.Name);
            updater.UpdaterLog += Log.Msg;
            // This handler runs on the check's thread and saves at once; it is the save that the
            // date save below must not overlap.
            updater.NewManifestUrl += url => { settings.ManifestURL = url; settings.Save(); };
            // The date is saved before the check's thread starts, as that thread saves a new manifest
            // address: two saves at once fail on user.config (a sharing violation).
            if (settings.LastManifestCheck.AddDays(8) < DateTime.Today)
            {
                settings.LastManifestCheck = DateTime.Today;
                settings.Save();
            }
            // The check starts on every load, not only when the date moved; the updater got the
            // old check date when it was built, before the date could change above.
            updater.CheckUpdates(false);
        }

        private void ShowMediaItems()
        {
            // Stops the list from repainting for each added row until EndUpdate.
            lstItems.BeginUpdate();
            lstItems.Items.Clear();
            foreach (FeedsDS.MediaItemDTRow row in Settings.Instance.Feeds.MediaItemDT.Rows)
            {
                // A row whose RssFeedID matches no feed, such as the default 0, gets an empty feed
                // name; a row without a file gets an empty file column.
                FeedsDS.FeedsDTRow feed = row.FeedsDTRow;
                lstItems.Items.Add(new ListViewItem(new string[] {
                    feed == null ? "" : feed.Name, row.RssTitle, row.RssPublishDate.ToString("g"),
                    row.IsFilePathNull() ? "" : Path.GetFileName(row.FilePath) }));
            }
            lstItems.EndUpdate();
        }

        private void ShowStatus(string text)
        {
            lblStatus.Text = text;
            // Update repaints the label at once; the caller keeps working on the UI thread, so
            // without it the text would not show until the handler returns.
            lblStatus.Update();
        }

        private void BtnRefreshClick(object sender, EventArgs e)
        {
            ShowStatus(GuiStrings.Podform_CheckingFeeds);
            // Select() with no filter returns every feed row; a feed that cannot be read gives
            // null and is skipped without a message.
            foreach (FeedsDS.FeedsDTRow feedRow in Settings.Instance.Feeds.FeedsDT.Select())
            {
                Feed feed = Feed.GetFeed(feedRow.Url);
                if (feed != null) { feed.SaveMediaItems(); }
            }
            Settings.Instance.Save();
            ShowStatus("");
            ShowMediaItems();
        }

        private void BtnSyncClick(object sender, EventArgs e)
        {
            ShowStatus(GuiStrings.Podform_Downloading);
            // The finally block saves and rebuilds the list even if Download or CopyToPlayer
            // throws, so file paths already recorded for downloaded items are kept.
            try
            {
                Download();
                CopyToPlayer();
            }
            finally
            {
                Settings.Instance.Save();
                ShowStatus("");
                ShowMediaItems();
            }
        }

        /// <summary>
        /// Downloads the items marked for download into the library, through the download queue;
        /// no new download starts once LibraryLimit MB were downloaded (0: no limit).
        /// </summary>
        private void Download()
        {
            Settings settings = Settings.Instance;
            FeedQueue queue = new FeedQueue();
            // Only items that are marked for download and have no file yet are queued; each item
            // carries its feed name, which picks its library folder.
            foreach (FeedsDS.MediaItemDTRow row in settings.Feeds.MediaItemDT.Select("Download = true AND FilePath IS NULL"))
            {
                FeedsDS.FeedsDTRow feed = row.FeedsDTRow;
                queue.Enqueue(new MediaItem { Url = row.Url, Download = true, FeedName = feed == null ? "" : feed.Name });
            }

            long downloaded = 0;
            using (WebClient client = new WebClient())
            {
                for (MediaItem mi = queue.Dequeue(); mi != null; mi = queue.Dequeue())
                {
                    // The limit is checked before each download and not against the next file's
                    // size, so the last file can pass it. With a 100 MB limit and 95 MB done, a 30
                    // MB file still downloads and ends at 125 MB.
                    if (settings.LibraryLimit > 0 && downloaded >= settings.LibraryLimit * Megabyte) { break; }
                    // LibraryPath is joined by plain concatenation, so the feed folder lands
                    // inside it only when LibraryPath ends in a separator.
                    string folder = settings.LibraryPath + DirectoryOperations.Instance.SafeName(mi.FeedName);
                    mi.FullPath = folder + Path.DirectorySeparatorChar + mi.FileName;
                    try
                    {
                        Directory.CreateDirectory(folder);
                        client.DownloadFile(mi.Url, mi.FullPath);
                    }
                    catch (Exception ex)
                    {
                        // A failed download is logged and skipped; its row keeps Download true and
                        // no FilePath, so the next Sync queues it again.
                        Log.Msg("Download failed: " + mi.Url + Environment.NewLine + ex.ToString());
                        continue;
                    }
                    // Only finished downloads count toward the limit.
                    downloaded += FileOperations.Instance.FileSize(mi.FullPath);
                    // The row is found again by file name and marked as downloaded, which moves it
                    // out of the download filter above and into CopyToPlayer's.
                    FeedsDS.MediaItemDTRow item = MediaItemManager.Instance.GetMediaItemRow(mi.FileName);
                    item.FilePath = mi.FullPath;
                    item.Download = false;
                }
            }
        }

        /// <summary>
        /// Copies each downloaded file that the player folder lacks, until CopyLimit MB were copied
        /// (0: no limit); with no player folder, or one that is not found, nothing is copied.
        /// </summary>
        private void CopyToPlayer()
        {
            Settings settings = Settings.Instance;
            if (string.IsNullOrEmpty(settings.PlayerPath) || !Directory.Exists(settings.PlayerPath)) { return; }

            long copied = 0;
            foreach (FeedsDS.MediaItemDTRow row in settings.Feeds.MediaItemDT.Select("FilePath IS NOT NULL"))
            {
                // As with downloads, the limit is checked before each copy, so the last copy can
                // go past it.
                if (settings.CopyLimit > 0 && copied >= settings.CopyLimit * Megabyte) { break; }
                // The target keeps only the file name, so files of the same name from two feeds
                // share one target and only the first is copied.
                string target = Path.Combine(settings.PlayerPath, Path.GetFileName(row.FilePath));
                // A missing library file is skipped, and so is one already on the player, so each
                // Sync copies only what is new there.
                if (!FileOperations.Instance.Exists(row.FilePath) || FileOperations.Instance.Exists(target)) { continue; }
                new AsyncCopy(row.FilePath, target).Copy(true);
                copied += FileOperations.Instance.FileSize(target);
            }
        }

        private void BtnSettingsClick(object sender, EventArgs e)
        {
            new SettingsWizardManager().Start(this);
            // The list is rebuilt after the wizard returns, so it shows the table as it stands
            // then.
            ShowMediaItems();
        }

        protected override void Dispose(bool disposing)
        {
            // components holds the tooltip, so disposing it frees the tooltip with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lstItems = new ListView();
            this.lblStatus = new Label();
            this.btnRefresh = new zalmeTro.Controls.FlatButton();
            this.btnSync = new zalmeTro.Controls.FlatButton();
            this.btnSettings = new zalmeTro.Controls.FlatButton();
            this.toolTip1 = new ToolTip(this.components);
            this.SuspendLayout();
            this.btnRefresh.Location = new Point(12, 12);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new EventHandler(this.BtnRefreshClick);
            this.btnSync.Location = new Point(120, 12);
            this.btnSync.Name = "btnSync";
            this.btnSync.Text = "Sync";
            this.btnSync.Click += new EventHandler(this.BtnSyncClick);
            this.btnSettings.Location = new Point(228, 12);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Text = "Settings";
            this.btnSettings.Click += new EventHandler(this.BtnSettingsClick);
            foreach (zalmeTro.Controls.FlatButton button in new[] { this.btnRefresh, this.btnSync, this.btnSettings })
            {
                button.BackColor = Color.Khaki;
                button.FlatAppearance.BorderColor = Color.DarkGray;
                button.FlatAppearance.MouseDownBackColor = Color.DarkKhaki;
                button.FlatAppearance.MouseOverBackColor = BaseForm.FlatOverColor;
                button.Size = new Size(100, 30);
            }
            this.lstItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lstItems.Columns.Add("Feed", 140);
            this.lstItems.Columns.Add("Title", 250);
            this.lstItems.Columns.Add("Published", 120);
            this.lstItems.Columns.Add("File", 100);
            this.lstItems.FullRowSelect = true;
            this.lstItems.Location = new Point(12, 52);
            this.lstItems.Name = "lstItems";
            this.lstItems.Size = new Size(616, 300);
            this.lstItems.View = View.Details;
            this.lblStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblStatus.Location = new Point(12, 358);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(616, 36);
            this.ClientSize = new Size(640, 400);
            this.Controls.AddRange(new Control[] { this.btnRefresh, this.btnSync, this.btnSettings, this.lstItems, this.lblStatus });
            this.Name = "PodForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "zalmeTro";
            this.Load += new EventHandler(this.PodFormLoad);
            this.ResumeLayout(false);
        }
    }
}
