/*
 * Drives the whole Windows Forms program. Tests start the real entry point with command-line
 * switches, or open the wizard, dialogs and main window directly. User.Answers queues one action
 * per window that appears, which fills fields and presses buttons by control name. Results are
 * checked by clearing Settings.Instance and reading back what was saved in the per-test data
 * folder. The local WebServer serves feeds, episodes and manifests, so refresh, sync and the
 * update check run without outside access.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using zalmeTro.Core;
using zalmeTro.Feeds;
using Xunit;
using static zalmeTro.Tests.User;

namespace zalmeTro.Tests
{
    public class ProgramTests : AppFolderTest
    {
        public ProgramTests()
        {
            // Forms read their texts through GuiStrings, so fixing en-US gives the English
            // captions the asserts expect, unless a language switch overrides it.
            GuiStrings.Culture = CultureInfo.GetCultureInfo("en-US");
            // No update check unless a test asks for one.
            Properties.Settings.Default.LastManifestCheck = DateTime.Today;
        }

        /// <summary>
        /// Invokes the entry point of PodForm's assembly by reflection, so the real startup code,
        /// switch parsing included, runs in the test process; Main returns only after the program's
        /// windows close.
        /// </summary>
        static void Main(params string[] args)
        {
            typeof(PodForm).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        /// <summary>
        /// The final answer for runs that reach the main window: it checks the window is PodForm
        /// and closes it, which lets Main return.
        /// </summary>
        static Action<Form> ClosePodForm()
        {
            return form => { Assert.IsType<PodForm>(form); form.Close(); };
        }

        [Fact]
        public void FirstStartRunsTheWizardAndOkSavesEveryValue()
        {
            string player = Path.Combine(Folder, "player");
            // One answer per window in order. The first sets the player folder, and the second
            // checks the free-space label. The third passes unchanged, and the fourth ticks
            // resample and presses OK. The last closes the main window that opens after the
            // wizard.
            Answers(
                form => { Find<TextBox>(form, "txtPlayerFolder").Text = player; Press(form, "btnNext"); },
                form => { Assert.Contains("MB to use", Find<Label>(form, "lblLibraryFreeSpace").Text); Press(form, "btnNext"); },
                Click("btnNext"),
                form => { Find<CheckBox>(form, "chkResample").Checked = true; Press(form, "btnOK"); },
                ClosePodForm());
            Main();

            Settings.Instance = null;
            Settings saved = Settings.Instance;
            Assert.True(saved.HasRunWizard);
            Assert.Equal(player, saved.PlayerPath);
            // Values that were not changed on the pages keep the wizard's defaults: 4000, 15000,
            // 128 and 100.
            Assert.Equal(4000, saved.CopyLimit);
            Assert.Equal(15000, saved.LibraryLimit);
            Assert.Equal(128, saved.Bitrate);
            Assert.True(saved.Resample);
            Assert.Equal(100, saved.Speed);
        }

        [Fact]
        public void RootAndLanguageSwitchesSetTheDataFolderAndTextsAndCancelSavesNothing()
        {
            string root = Path.Combine(Folder, "root");
            // Each pass runs with a language switch and expects the first wizard page's caption in
            // that language.
            foreach (var language in new[] { Tuple.Create("-svSE", "Poddspelarens sökväg"), Tuple.Create("-enUS", "Podcast player path") })
            {
                string caption = null;
                // Even after Cancel the main window opens, so ClosePodForm follows.
                Answers(form => { caption = form.Text; Press(form, "btnCancel"); }, ClosePodForm());
                Main("-root:" + root, language.Item1);
                Assert.Equal(language.Item2, caption);
                // -root: sets AppFolder to the given folder. Because the wizard was cancelled, no
                // settings.xml is written there.
                Assert.Equal(root, Settings.Instance.AppFolder);
                Assert.False(File.Exists(Path.Combine(root, "settings.xml")));
            }
        }

        [Fact]
        public void LaterStartRemovesStrayLibraryFilesAndOpensTheMainWindow()
        {
            new LibMan.StrayFiles(Settings.Instance.LibraryPath).Clean();
            string feedFolder = Path.Combine(Settings.Instance.LibraryPath, "Feed");
            Directory.CreateDirectory(feedFolder);
            string kept = Path.Combine(feedFolder, "kept.mp3"), stray = Path.Combine(feedFolder, "stray.mp3");
            File.WriteAllText(kept, "k");
            File.WriteAllText(stray, "s");
            // With HasRunWizard saved as true, the main window is the only window answered.
            Settings.Instance.HasRunWizard = true;
            // Only kept.mp3 has a row with its FilePath, so stray.mp3 is the file that no row
            // accounts for.
            Settings.Instance.Feeds.MediaItemDT.AddMediaItemDTRow("kept.mp3", kept, "t", "d", DateTime.Today, null, null,
                "http://h/kept.mp3", false, false, false, false, 1, false, "l", null);
            Settings.Instance.Save();
            // Clearing Instance makes Main load the saved state, as a later start of the program
            // would.
            Settings.Instance = null;

            Answers(ClosePodForm());
            Main();
            Assert.True(File.Exists(kept));
            Assert.False(File.Exists(stray));
        }

        [Fact]
        public void UninstallAsksAndDeletesTheDataFolderOnYesOnly()
        {
            // Save gives the data folder stored content before the uninstall runs.
            Settings.Instance.Save();
            // The confirmation is a message box, so its buttons are found by their text.
            Answers(Click("No"));
            Main("-uninstall");
            Assert.True(Directory.Exists(Folder));

            Answers(Click("Yes"));
            Main("-uninstall");
            Assert.False(Directory.Exists(Folder));
        }

        [Fact]
        public void UnknownSwitchShowsAMessageAndEnds()
        {
            string caption = null;
            // An unknown switch shows a message box with the program name as its caption, and the
            // run ends without writing settings.
            Answers(form => { caption = form.Text; Press(form, "OK"); });
            Main("-bogus");
            Assert.Equal("zalmeTro", caption);
            Assert.False(File.Exists(Path.Combine(Folder, "settings.xml")));
        }

        [Fact]
        public void FeedPageAddsAFeedThroughTheDialogAndDeletesTheSelectedOne()
        {
            // The feed is a local file, so the dialog reads it without network access.
            string url = RssFile("Local", Item("one", DateTime.Now.AddDays(-1), "http://h/one.mp3"));
            // A library folder named after the feed, which deleting the feed must remove.
            string folder = Settings.Instance.LibraryPath + "Local";
            Directory.CreateDirectory(folder);
            int listed = -1;
            // The feed page is answered twice, once on each side of the dialog. First Add is
            // disabled until a URL is typed. Then the ConfirmNewFeed dialog shows the item count.
            // Back on the feed page, the new row is selected, deleted and the page cancelled.
            Answers(
                form =>
                {
                    Assert.False(Find<Button>(form, "btnAdd").Enabled);
                    Find<TextBox>(form, "txtUrl").Text = url;
                    Press(form, "btnAdd");
                },
                form => { Assert.Contains("Contains: 1", Find<Label>(form, "lblContains").Text); Press(form, "btnOK"); },
                form =>
                {
                    DataGridView grid = Find<DataGridView>(form, "grdFeeds");
                    listed = grid.Rows.Count;
                    grid.Rows[0].Selected = true;
                    Press(form, "btnDelete");
                    Press(form, "btnCancel");
                });
            new SettingsWizardManager(3, 4).Start(null);

            Assert.Equal(1, listed);
            // Delete removed the row and the folder at once, yet Cancel saved nothing after it. A
            // fresh Settings still reads Local from disk, because it was saved when it was added.
            Assert.Equal(0, Settings.Instance.Feeds.FeedsDT.Rows.Count);
            Assert.False(Directory.Exists(folder));

            Settings.Instance = null;
            Assert.Equal("Local", Settings.Instance.Feeds.FeedRows().Single().Name);
        }

        [Fact]
        public void ConfirmNewFeedStoresTheFeedWithItsAgeLimitAndRefusesWhatIsNoFeed()
        {
            string url = RssFile("Local", Item("one", DateTime.Now.AddDays(-1), "http://h/one.mp3"));
            // With udDays set to 3, the stored LastFetchDate is today's midnight minus three days.
            Answers(form => { Find<NumericUpDown>(form, "udDays").Value = 3; Press(form, "btnOK"); });
            new ConfirmNewFeed(url).ShowDialog();
            FeedsDS.FeedsDTRow feed = Settings.Instance.Feeds.FeedRows().Single();
            Assert.Equal(url, feed.Url);
            Assert.Equal(DateTime.Today.AddDays(-3), feed.LastFetchDate);

            string page = Path.Combine(Folder, "page.html");
            File.WriteAllText(page, "<html>");
            // For a file that isn't a feed, the dialog is built with OK disabled; it is never
            // shown, so no answer is needed.
            Assert.False(Find<Button>(new ConfirmNewFeed(page), "btnOK").Enabled);
        }

        [Fact]
        public void SettingsReopensTheWizardOnTheStoredValues()
        {
            // These values are set on the live Settings so the wizard opened from btnSettings
            // starts from them. Passing every page with Next and OK must save them unchanged.
            Settings stored = Settings.Instance;
            stored.PlayerPath = Folder;
            stored.CopyLimit = 500;
            stored.LibraryLimit = 5000;
            stored.Bitrate = 192;
            stored.Resample = true;
            stored.Speed = 150;
            using (var main = new PodForm())
            {
                main.Show();
                Answers(Click("btnNext"), Click("btnNext"), Click("btnNext"), Click("btnOK"));
                // Pressing btnSettings shows the wizard modally, and the Answers set up just
                // before walk its four pages.
                Press(main, "btnSettings");
            }
            Settings.Instance = null;
            Settings saved = Settings.Instance;
            Assert.Equal(Folder, saved.PlayerPath);
            Assert.Equal(500, saved.CopyLimit);
            Assert.Equal(5000, saved.LibraryLimit);
            Assert.Equal(192, saved.Bitrate);
            Assert.Equal(150, saved.Speed);

            // OK on a page before the last keeps the stored bitrate, resample and speed.
            Answers(Click("btnOK"));
            // Only the pages given to SettingsWizardManager are shown, so a single OK answers the
            // whole run.
            new SettingsWizardManager(3, 3).Start(null);
            Settings.Instance = null;
            Assert.Equal(192, Settings.Instance.Bitrate);
            Assert.True(Settings.Instance.Resample);
            Assert.Equal(150, Settings.Instance.Speed);

            Answers(form => { Find<ComboBox>(form, "cboBitRate").Text = "160"; Press(form, "btnOK"); });
            // Typing into the bit-rate combo's text, without choosing a list entry, is enough for
            // OK to store 160.
            new SettingsWizardManager(4, 4).Start(null);
            Settings.Instance = null;
            Assert.Equal(160, Settings.Instance.Bitrate);
        }

        [Fact]
        public void RefreshRecordsNewItemsAndSyncDownloadsAndCopiesWithinTheLimits()
        {
            using (var web = new WebServer())
            using (var main = new PodForm())
            {
                // Three 1200 KB episodes, published one, two and three hours ago.
                var episode = new byte[1200 * 1024];
                var items = new StringBuilder();
                for (int i = 1; i <= 3; i++)
                {
                    web.Files["/e" + i + ".mp3"] = episode;
                    items.Append(Item("Episode " + i, DateTime.Now.AddHours(-i), web.Url + "e" + i + ".mp3"));
                }
                // The feed XML is built by RssFile and then served from memory, so it is fetched
                // over HTTP.
                web.Files["/feed.xml"] = Encoding.UTF8.GetBytes(File.ReadAllText(RssFile("Web", items.ToString())));
                Core.Feeds.Feed.AddFeed(web.Url + "feed.xml", "Web", DateTime.Today.AddDays(-10));
                // The server answers this second feed's URL with 404, so Refresh has to carry on
                // past a feed it cannot fetch.
                Core.Feeds.Feed.AddFeed(web.Url + "gone.xml", "Gone", DateTime.Today.AddDays(-10));
                Settings settings = Settings.Instance;
                main.Show();

                // Refresh records all three items, each marked for download, and lists them.
                Press(main, "btnRefresh");
                Assert.Equal(3, Find<ListView>(main, "lstItems").Items.Count);
                Assert.True(settings.Feeds.MediaItemRows().All(row => row.Download));

                // With LibraryLimit 1, only one episode is downloaded into the feed's library
                // folder, and the other two stay marked. The player path doesn't exist, so nothing
                // is copied and the folder isn't created.
                settings.LibraryLimit = 1;
                settings.PlayerPath = Path.Combine(Folder, "no player");
                Press(main, "btnSync");
                string library = settings.LibraryPath + "Web";
                Assert.Single(Directory.GetFiles(library));
                Assert.Equal(2, settings.Feeds.MediaItemRows().Count(row => row.Download));
                Assert.False(Directory.Exists(settings.PlayerPath));

                // With LibraryLimit 0 the other two episodes download, making three files. Every
                // row loses its mark and gets an existing FilePath. CopyLimit 1 lets exactly one
                // episode reach the player folder.
                settings.LibraryLimit = 0;
                settings.CopyLimit = 1;
                settings.PlayerPath = Path.Combine(Folder, "player");
                Directory.CreateDirectory(settings.PlayerPath);
                Press(main, "btnSync");
                Assert.Equal(3, Directory.GetFiles(library).Length);
                Assert.True(settings.Feeds.MediaItemRows().All(row => !row.Download && File.Exists(row.FilePath)));
                Assert.Equal(episode, File.ReadAllBytes(Directory.GetFiles(settings.PlayerPath).Single()));

                // A fresh Settings reads back all three FilePath values, which shows that sync
                // saved them.
                Settings.Instance = null;
                Assert.Equal(3, Settings.Instance.Feeds.MediaItemRows().Count(row => !row.IsFilePathNull()));
            }
        }

        [Fact]
        public void UpdateCheckAtStartStoresTheNewManifestAddress()
        {
            using (var web = new WebServer())
            {
                // A manifest with version 0 and one default locale URL; the startup check should
                // store that URL as the new ManifestURL.
                web.Files["/m.xml"] = Encoding.UTF8.GetBytes("<ManifestData><LU><LN>default</LN><U>" + web.Url
                    + "next.xml</U></LU><AV>0</AV></ManifestData>");
                Properties.Settings settings = Properties.Settings.Default;
                settings.ManifestURL = web.Url + "m.xml";
                // A last check long ago makes the update check at startup due.
                settings.LastManifestCheck = new DateTime(2001, 1, 1);
                using (var main = new PodForm())
                {
                    main.Show();
                    // The check runs in the background, so the test polls for up to ten seconds
                    // while the window stays open.
                    for (int wait = 0; wait < 100 && settings.ManifestURL != web.Url + "next.xml"; wait++) Thread.Sleep(100);
                }
                Assert.Equal(web.Url + "next.xml", settings.ManifestURL);
                Assert.Equal(DateTime.Today, settings.LastManifestCheck);
            }
        }
    }
}
