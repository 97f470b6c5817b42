/*
 * Exercises the feed, library and copy layer of zalmeTro.Core against real files in the per-test
 * data folder that AppFolderTest creates and removes. Feeds are written as local RSS files by
 * RssFile and Item, then read through Feed.GetFeed, stored through Feed.AddFeed and
 * SaveMediaItems, and inspected through the FeedsDS rows held by Settings.Instance.
 * Settings.Instance and MediaItemManager.Instance are reset before each test, so every row count
 * here starts from zero. The AsyncCopy tests cover synchronous and threaded copying, stopping
 * early, and a failed copy that closes its streams and reports through Log over UDP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using quavaRen;
using zalmeTro.Core;
using zalmeTro.Core.Feeds;
using Xunit;

namespace zalmeTro.Tests
{
    public class CoreTests : AppFolderTest
    {
        [Fact]
        public void GetFeedLoadsAnRssFileAndRefusesWhatIsNoFeed()
        {
            // Both dates are local midnights, five and one days back; Item writes pubDate in UTC,
            // so the asserts compare against the UTC forms of these values.
            DateTime older = DateTime.Today.AddDays(-5), newer = DateTime.Today.AddDays(-1);
            // The newer item comes first in the file, so the asserts show that ItemsMetaData picks
            // the earliest and latest dates by value, not by position.
            Feed feed = Feed.GetFeed(RssFile("Talk", Item("one", newer, "http://h/1.mp3"), Item("two", older, "http://h/2.mp3")));
            Assert.Equal("Talk", feed.Name());
            DateTime first, last;
            int count;
            feed.ItemsMetaData(out first, out last, out count);
            Assert.Equal(2, count);
            Assert.Equal(older.ToUniversalTime(), first);
            Assert.Equal(newer.ToUniversalTime(), last);

            string notXml = Path.Combine(Folder, "page.html");
            File.WriteAllText(notXml, "<html><p>no feed</html");
            string atom = Path.Combine(Folder, "atom.xml");
            // This is well-formed XML, but it is Atom rather than RSS, and it must be refused just
            // like the broken HTML.
            File.WriteAllText(atom, "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>A</title></feed>");
            // An empty path, malformed markup, a non-RSS feed and a missing file all give null
            // rather than an exception.
            Assert.Null(Feed.GetFeed(""));
            Assert.Null(Feed.GetFeed(notXml));
            Assert.Null(Feed.GetFeed(atom));
            Assert.Null(Feed.GetFeed(Path.Combine(Folder, "missing.xml")));
        }

        [Fact]
        public void SaveMediaItemsRecordsNewItemsOnceAndMovesTheLastFetchForward()
        {
            // Every item date is relative to this one captured time, so the ten-day cut-off splits
            // them the same way on each run.
            DateTime now = DateTime.Now;
            // Worked case with the last fetch ten days back: the 20-day-old item falls before the
            // cut-off and is skipped. The 6-day-old item is stored but not marked for download.
            // The 1-day and 2-hour items are stored and marked. The last item uses media:content
            // instead of an enclosure.
            string url = RssFile("News",
                Item("ancient", now.AddDays(-20), "http://h/ancient.mp3"),
                Item("week", now.AddDays(-6), "http://h/week.mp3"),
                Item("fresh", now.AddDays(-1), "http://h/fresh.mp3?via=rss"),
                Item("media", now.AddHours(-2), "http://h/media.mp3", enclosure: false));
            Feed.AddFeed(url, "News", now.AddDays(-10));
            FeedsDS.FeedsDTRow feedRow = Settings.Instance.Feeds.FeedRows().Single();

            Feed.GetFeed(url).SaveMediaItems();
            // Rows are keyed through the untyped FileName indexer; ToDictionary throws on a
            // duplicate key, so a second row with the same file name fails the test here.
            var rows = feedRow.GetMediaItemDTRows().ToDictionary(r => (string)r["FileName"]);
            Assert.Equal(new[] { "fresh.mp3", "media.mp3", "week.mp3" }, rows.Keys.OrderBy(k => k));
            Assert.False(rows["week.mp3"].Download);
            Assert.True(rows["fresh.mp3"].Download);
            Assert.True(rows["media.mp3"].Download);
            Assert.Equal("http://h/media.mp3", rows["media.mp3"].Url);
            // Newly recorded items are expected to carry no FilePath.
            Assert.True(rows["fresh.mp3"].IsFilePathNull());
            // LastFetchDate moves to the date of the newest stored item, the two-hour-old media
            // item.
            Assert.Equal(rows["media.mp3"].RssPublishDate, feedRow.LastFetchDate);

            // Fetching the same feed a second time must add no rows, so the count stays at three.
            Feed.GetFeed(url).SaveMediaItems();
            Assert.Equal(3, Settings.Instance.Feeds.MediaItemDT.Rows.Count);

            // This feed is read from a file but was never passed to AddFeed, so it has no FeedsDT
            // row and none of its items may be stored.
            Feed.GetFeed(RssFile("Unstored", Item("lone", now, "http://h/lone.mp3"))).SaveMediaItems();
            Assert.Equal(3, Settings.Instance.Feeds.MediaItemDT.Rows.Count);
        }

        [Fact]
        public void SaveMediaItemsTiesAnUntiedLibraryFileToItsFeedWithoutMarkingIt()
        {
            string url = RssFile("Tied", Item("kept", DateTime.Now.AddHours(-1), "http://h/kept.mp3"));
            Feed.AddFeed(url, "Tied", DateTime.Now.AddDays(-2));
            // A library row with a matching FileName but no feed row, no URL and no download mark.
            FeedsDS.MediaItemDTRow untied = Settings.Instance.Feeds.MediaItemDT.AddMediaItemDTRow("kept.mp3", "/lib/kept.mp3",
                null, null, DateTime.Now, null, null, null, false, false, false, false, 0, false, null, null);
            // With no parent feed row, RssFeedID reads as 0.
            Assert.Equal(0, untied.RssFeedID);

            // SaveMediaItems is expected to attach this existing row to the feed by matching
            // FileName and fill in its RSS title. It adds no second row and leaves Download false.
            Feed.GetFeed(url).SaveMediaItems();
            Assert.Equal(Settings.Instance.Feeds.FeedRows().Single().RssFeedID, untied.RssFeedID);
            Assert.Equal("kept", untied.RssTitle);
            Assert.False(untied.Download);
            Assert.Equal(1, Settings.Instance.Feeds.MediaItemDT.Rows.Count);
            // The apostrophe case checks that a file name containing a quote character is looked
            // up without throwing and simply finds nothing.
            Assert.Same(untied, MediaItemManager.Instance.GetMediaItemRow("kept.mp3"));
            Assert.Null(MediaItemManager.Instance.GetMediaItemRow("It's.mp3"));
        }

        [Fact]
        public void AddFeedAndSettingsAreReadBackByAFreshSettings()
        {
            // The values are set on the live Settings and written by Save. Clearing Instance
            // afterwards makes the next read load them back from the data folder.
            Settings.Instance.PlayerPath = "/media/player";
            Settings.Instance.CopyLimit = 700;
            Feed.AddFeed("http://h/a.xml", "A", new DateTime(2026, 1, 2));
            // The item is marked for download and has no FilePath, so the round trip checks both a
            // set flag and a null column.
            Settings.Instance.Feeds.MediaItemDT.AddMediaItemDTRow("a.mp3", null, "A1", "d", DateTime.Today, null, null,
                "http://h/a.mp3", false, true, false, false, 10, false, "l", Settings.Instance.Feeds.FeedRows().Single());
            Settings.Instance.Save();

            // Clearing Instance drops the cached object, so the next Instance read builds a new
            // one from the saved data.
            Settings.Instance = null;
            Settings read = Settings.Instance;
            Assert.Equal("/media/player", read.PlayerPath);
            Assert.Equal(700, read.CopyLimit);
            // LibraryPath defaults to a Library folder under the data folder and ends with a
            // directory separator, which is why the tests join names onto it with plain string
            // concatenation.
            Assert.Equal(Path.Combine(Folder, "Library") + Path.DirectorySeparatorChar, read.LibraryPath);
            FeedsDS.FeedsDTRow feed = read.Feeds.FeedRows().Single();
            Assert.Equal("A", feed.Name);
            Assert.Equal(new DateTime(2026, 1, 2), feed.LastFetchDate);
            FeedsDS.MediaItemDTRow item = feed.GetMediaItemDTRows().Single();
            Assert.True(item.Download);
            Assert.True(item.IsFilePathNull());

            // A feed added after the reload must get a new RssFeedID and must not reuse the one
            // read back from disk.
            Feed.AddFeed("http://h/b.xml", "B", DateTime.Today);
            Assert.NotEqual(feed.RssFeedID, read.Feeds.FeedRows().Single(f => f.Name == "B").RssFeedID);
        }

        [Fact]
        public void DeleteFeedRemovesItsItemsAndLibraryFolderOnly()
        {
            // The name contains characters that are not allowed in folder names, so its library
            // folder is located through SafeName, the same mapping DeleteFeed has to apply.
            Feed.AddFeed("http://h/a.xml", "A: talk?", DateTime.Today);
            Feed.AddFeed("http://h/b.xml", "B", DateTime.Today);
            var feeds = Settings.Instance.Feeds;
            // ToList takes a snapshot of the rows before child rows are added. Each feed gets one
            // item named after itself.
            foreach (FeedsDS.FeedsDTRow feed in feeds.FeedRows().ToList())
                feeds.MediaItemDT.AddMediaItemDTRow(feed.Name + ".mp3", null, "t", "d", DateTime.Today, null, null, "u",
                    false, true, false, false, 1, false, "l", feed);
            string folder = Settings.Instance.LibraryPath + DirectoryOperations.Instance.SafeName("A: talk?");
            string other = Settings.Instance.LibraryPath + DirectoryOperations.Instance.SafeName("B");
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(other);
            File.WriteAllText(Path.Combine(folder, "a.mp3"), "x");

            // Deleting A must remove its feed row, its item row and its folder together with the
            // file inside. B's row, item and folder must stay.
            Feed.DeleteFeed("A: talk?");
            Assert.Equal("B", feeds.FeedRows().Single().Name);
            Assert.Equal("B.mp3", feeds.MediaItemRows().Single()["FileName"]);
            Assert.False(Directory.Exists(folder));
            Assert.True(Directory.Exists(other));
            // A name that no longer exists makes DeleteFeed throw IndexOutOfRangeException, and
            // the test pins that behavior.
            Assert.Throws<IndexOutOfRangeException>(() => Feed.DeleteFeed("A: talk?"));
        }

        [Fact]
        public void DirectoryOperationsNameFoldersSafelyAndMeasureFreeSpace()
        {
            DirectoryOperations directories = DirectoryOperations.Instance;
            // SafeName replaces each of / : ? with an underscore. Both '..' and the empty string
            // become a single underscore, so no result is empty or points to the parent folder.
            Assert.Equal("a_b_c_", directories.SafeName("a/b:c?"));
            Assert.Equal("_", directories.SafeName(".."));
            Assert.Equal("_", directories.SafeName(""));
            // FreeSpace gives 0 for an empty path. For a path whose folders don't exist yet, it
            // still reports a positive amount.
            Assert.Equal(0, directories.FreeSpace(""));
            Assert.True(directories.FreeSpace(Path.Combine(Folder, "not", "yet")) > 0);
            // Deleting a missing folder must not throw; the test passes just by returning.
            directories.Delete(Path.Combine(Folder, "missing"));
        }

        [Fact]
        public void FeedQueueTakesMarkedItemsOncePerFileNameInOrder()
        {
            // FeedQueue skips items not marked for download. It also skips an item whose file
            // name, taken from the URL without host or query, matches one already queued. Here
            // both a.mp3 URLs give a.mp3, so the second is dropped. The rest come out in the order
            // added.
            var queue = new FeedQueue();
            queue.Enqueue(new MediaItem { Url = "http://h/a.mp3", Download = true });
            queue.Enqueue(new MediaItem { Url = "http://h/skip.mp3", Download = false });
            queue.Enqueue(new MediaItem { Url = "http://other/a.mp3?again", Download = true });
            queue.Enqueue(new MediaItem { Url = "http://h/b.mp3", Download = true });

            Assert.Equal("http://h/a.mp3", queue.Dequeue().Url);
            Assert.Equal("b.mp3", queue.Dequeue().FileName);
            // An empty queue returns null instead of throwing.
            Assert.Null(queue.Dequeue());
        }

        [Fact]
        public void AsyncCopyCopiesWithProgressAndRefusesToOverwrite()
        {
            string from = Path.Combine(Folder, "from.bin"), to = Path.Combine(Folder, "to.bin");
            // The bytes follow a repeating 0–255 pattern rather than zeros, so a chunk written to
            // the wrong place would change the compared contents.
            File.WriteAllBytes(from, Enumerable.Range(0, 600000).Select(i => (byte)i).ToArray());
            var progress = new List<int>();
            bool done = false;
            var copy = new AsyncCopy();
            copy.Progress += p => progress.Add(p);
            copy.Done += () => done = true;
            // The asserts follow the call directly, which relies on the final true making the copy
            // run on the calling thread.
            copy.Copy(from, to, false, true);
            Assert.Equal(File.ReadAllBytes(from), File.ReadAllBytes(to));
            // Progress reports a percentage that ends at 100, and Done has fired by the time Copy
            // returns.
            Assert.Equal(100, progress.Last());
            Assert.True(done);

            // The target already exists and the two-argument constructor doesn't overwrite, so
            // Copy throws ApplicationException. With true as the third argument, the old content
            // is replaced by all 600000 bytes.
            Assert.Throws<ApplicationException>(() => new AsyncCopy(from, to).Copy(true));
            File.WriteAllText(to, "old");
            new AsyncCopy(from, to, true).Copy(true);
            Assert.Equal(600000, new FileInfo(to).Length);
        }

        [Fact]
        public void AsyncCopyOfStreamsRunsOnItsOwnThreadAndForceEndStopsAfterTheChunk()
        {
            // The source holds three chunks of 262144 bytes. Calling ForceEnd from the first
            // Progress callback still lets that chunk finish, so exactly 262144 bytes reach the
            // target.
            var source = new MemoryStream(new byte[3 * 262144]);
            var target = new MemoryStream();
            var copy = new AsyncCopy(source, target, false);
            var finished = new ManualResetEvent(false);
            int thread = 0;
            bool stop = true;
            // The handler records which thread raised Progress, which shows that Copy(false) ran
            // off the test thread.
            copy.Progress += p => { thread = Thread.CurrentThread.ManagedThreadId; if (stop) copy.ForceEnd(); };
            copy.Done += () => finished.Set();
            copy.Copy(false);
            // Waits up to ten seconds for Done from the worker thread.
            Assert.True(finished.WaitOne(10000));
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, thread);
            Assert.Equal(262144, target.Length);

            // The same AsyncCopy runs again without being stopped. The source continues from its
            // position, so the remaining two chunks join the first and the target ends at 786432
            // bytes. A restarted source would have given 1048576.
            stop = false;
            copy.Copy(true);
            Assert.Equal(3 * 262144, target.Length);

            var packed = new MemoryStream();
            // leaveOpen true keeps packed usable after disposing the GZipStream, which finishes
            // the compressed data.
            using (var zip = new GZipStream(packed, CompressionMode.Compress, true)) zip.Write(source.ToArray(), 0, 3 * 262144);
            var unpacked = new MemoryStream();
            // A decompressing GZipStream cannot report its Length, so this checks that copying
            // works from a stream of unknown size.
            new AsyncCopy(new GZipStream(new MemoryStream(packed.ToArray()), CompressionMode.Decompress), unpacked, false).Copy(true);
            Assert.Equal(source.ToArray(), unpacked.ToArray());

            source = new MemoryStream(new byte[1000]);
            // The target is a fixed 10-byte MemoryStream that cannot grow, so writing 1000 bytes
            // throws NotSupportedException. On the synchronous path the exception reaches the
            // caller, and the source has been closed, as CanRead false shows.
            Assert.Throws<NotSupportedException>(() => new AsyncCopy(source, new MemoryStream(new byte[10]), true).Copy(true));
            Assert.False(source.CanRead);

            // On its own thread, a failing copy closes its streams and logs the failure.
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // The receive timeout turns a log line that never arrives into a SocketException
                // instead of a hang.
                receiver.Client.ReceiveTimeout = 10000;
                Log.setStaticPort(((IPEndPoint)receiver.Client.LocalEndPoint).Port);
                source = new MemoryStream(new byte[1000]);
                new AsyncCopy(source, new MemoryStream(new byte[10]), true).Copy(false);
                IPEndPoint from = null;
                // Log lines arrive as UTF-16 datagrams, and other lines may come first, so the
                // loop reads until one names the exception.
                while (!Encoding.Unicode.GetString(receiver.Receive(ref from)).Contains("NotSupportedException")) { }
                Assert.False(source.CanRead);
                // Log is pointed back at the shared sink before this receiver is disposed, so
                // later lines don't target a closed port.
                LogSink.Use();
            }
        }
    }
}
