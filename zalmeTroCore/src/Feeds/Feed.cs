using zalmeTro.Core.Feeds;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml;
using System.Net;
using System.IO;
using quavaRen;
using zalmeTro.Core;

namespace zalmeTro.Core.Feeds
{
    /// <summary>
    /// A feed for Podcasts.
    /// </summary>
    public abstract class Feed
    {
        /// <summary>
        /// Save all items from the feed.
        /// </summary>
        public abstract void SaveMediaItems();
        /// <summary>
        /// Get information about the media items.
        /// </summary>
        /// <param name="first">The publish date for the first podcast.</param>
        /// <param name="last">The publish date for the last podcast.</param>
        /// <param name="count">The amount of podcasts.</param>
        public abstract void ItemsMetaData(out DateTime first, out DateTime last, out int count);
        /// <summary>
        /// The name of the feed.
        /// </summary>
        public abstract string Name();

        /// <summary>
        /// FileOperations instance.
        /// </summary>
        protected FileOperations File = FileOperations.Instance;
        /// <summary>
        /// DirectoryOperations instance.
        /// </summary>
        protected DirectoryOperations Directory = DirectoryOperations.Instance;
        ///<summary>
        /// MediaItemManager instance.
        ///</summary>
        protected MediaItemManager _mediaItemManager =MediaItemManager.Instance;

        /// <summary>
        /// Creates a feed.
        /// </summary>
        protected Feed()
        {
        }

        /// <summary>
        /// Add feed.
        /// </summary>
        /// <param name="url">URL to the feed.</param>
        /// <param name="name">Name of the feed.</param>
        /// <param name="lastFetchDate">The time of last fetch for the feed.</param>
        public static void AddFeed(string url, string name, DateTime lastFetchDate)
        {
            Log.Msg("zalmeTro.Core.Feeds.Feed.AddFeed");
			Settings.Instance.Feeds.FeedsDT.AddFeedsDTRow(name,url,lastFetchDate);
			Settings.Instance.Feeds.FeedsDT.AcceptChanges();
            Settings.Instance.Save();
        }
        /// <summary>
        /// Create a feed from a URL.
        /// </summary>
        /// <param name="url">URL to the feed.</param>
        /// <returns>The feed, or null if it could not be loaded.</returns>
        public static Feed GetFeed(string url)
        {
            Log.Msg("zalmeTro.Core.Feeds.Feed.GetFeed");
            if (url == "") { return null; }
            WebClient wc = new WebClient();
            try
            {
                XmlDocument xml = new XmlDocument();

                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                readerSettings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(url, readerSettings))
                {
                    xml.Load(reader);
                }

                    // Quotes in the URL are doubled because DataTable.Select takes a filter
                    // expression in which a single quote closes the string literal.
                    FeedsDS.FeedsDTRow[] feedRows = (FeedsDS.FeedsDTRow[])Settings.Instance.Feeds.FeedsDT.Select("Url='" + url.Replace("'", "''") + "'");

                    XmlNodeList rss = xml.SelectNodes("//channel");
                    if (rss.Count > 0)
                    {
                        //Rss feed.
                        return new RssFeed(xml, feedRows);
                    }
                    else
                    {
                        //Atom
                        throw new NotImplementedException("Atom is not implemented yet.");
                    }
            }
            catch (Exception ex)
            {
                Log.Msg(ex.ToString());
                return null;
            }
            finally
            {
                wc.Dispose();
            }
        }

        /// <summary>
        /// Delete a feed.
        /// </summary>
        /// <param name="feedName">Name of feed to delete.</param>
        public static void DeleteFeed(string feedName)
        {
            Log.Msg("Enter lock in: Core.Feeds.Feed.DeleteFeed on Settings.Instance.Feeds:" + Settings.Instance.Feeds.GetHashCode().ToString());
            lock (Settings.Instance.Feeds)
            {
                // The folder path is the library path joined to the sanitised feed name, with no
                // separator added here.
                string path = Settings.Instance.LibraryPath + DirectoryOperations.Instance.SafeName(feedName);
                // Index 0 throws IndexOutOfRangeException when no feed row has this name, and a
                // null name matches the empty name rather than failing in Replace.
                FeedsDS.FeedsDTRow feedRow = (FeedsDS.FeedsDTRow)Settings.Instance.Feeds.FeedsDT.Select("Name='" + (feedName ?? "").Replace("'", "''") + "'")[0];
                // Child media rows are collected before the feed row is deleted, because a deleted
                // row can no longer navigate its relations.
                FeedsDS.MediaItemDTRow[] mediaItemRows = feedRow.GetMediaItemDTRows();
                foreach (FeedsDS.MediaItemDTRow mediaItemRow in mediaItemRows)
                {
                    mediaItemRow.Delete();
                }
                // AcceptChanges removes the rows marked deleted, so the media items are gone
                // before the feed row that owns them.
                Settings.Instance.Feeds.MediaItemDT.AcceptChanges();
                feedRow.Delete();
                Settings.Instance.Feeds.FeedsDT.AcceptChanges();

                // We need to remove it from settings first so we don't have any actions on items.
                DirectoryOperations.Instance.Delete(path);
                
            }
            Log.Msg("Exit lock in: Core.Feeds.Feed.DeleteFeed on Settings.Instance.Feeds:" + Settings.Instance.Feeds.GetHashCode().ToString());
        }
    }

    public class FeedQueue : List<MediaItem>
    {
        /// <summary>
        /// Enqueue a item in the queue.
        /// </summary>
        /// <param name="mi">Item to enqueue.</param>
        public void Enqueue(MediaItem mi)
        {
            Log.Msg("Enqueue " + mi.Url);
            //Only enqueue marked for downloading.
            if (!mi.Download) { return; }

            Log.Msg("Enter lock in: Core.Feeds.FeedQueue.Enqueue  on FeedQueue:" + this.GetHashCode().ToString());
            lock (this)
            {
                // The scan runs over a copy of the list, so the check sees a fixed snapshot while
                // the lock is held.
                foreach (MediaItem item in this.ToArray())
                {
                    // Items are told apart by FileName alone, so two URLs that map to the same
                    // file name are queued only once.
                    if (item.FileName == mi.FileName)
                    {
                        Log.Msg("Skipped queue, filename already exists.");
                        return;
                    }
                }
                Add(mi);
            }
            Log.Msg("Exit lock in: Core.Feeds.FeedQueue.Enqueue on FeedQueue:" + this.GetHashCode().ToString());
        }
        /// <summary>
        /// Dequeue first item
        /// </summary>
        public MediaItem Dequeue()
        {
            MediaItem mi = null;
            Log.Msg("Enter lock in: Core.Feeds.FeedQueue.Enqueue on FeedQueue:" + this.GetHashCode().ToString());
            lock(this)
            {
                // An empty queue returns null instead of throwing.
                if (this.Count > 0)
                {
                    // The first item is taken and removed inside the lock, so two callers can
                    // never dequeue the same item.
                    mi = this[0];
                    this.Remove(mi);
                    Log.Msg("Dequeue " + mi.Url);
                }
            }
            Log.Msg("Exit lock in: Core.Feeds.FeedQueue.Enqueue on FeedQueue:" + this.GetHashCode().ToString());
            return mi;
        }
    }

    /// <summary>
	/// A rss 2.0 <see cref="Feed"/>.
	/// </summary>
    public class RssFeed : Feed
    {
        private XmlDocument _xml;
        private FeedsDS.FeedsDTRow _feedRow;

        /// <summary>
        /// Creates a rss feed.
        /// </summary>
        /// <param name="xml">Feed xml document.</param>
        /// <param name="feedRows">Stored rows for the feed.</param>
        public RssFeed(XmlDocument xml,FeedsDS.FeedsDTRow[] feedRows)
        {
            _xml = xml;
            // With no stored row _feedRow stays null, and SaveMediaItems then logs each item as
            // belonging to a deleted feed.
            if(feedRows.Length>0)
            {
                _feedRow = feedRows[0];
            }
        }
        /// <summary>
        /// Save all items from the feed.
        /// </summary>
        public override void SaveMediaItems()
        {
            XmlNodeList rss = _xml.SelectNodes("//channel");
            // This holds the newest publish date among items newer than the last fetch; it stays
            // at MinValue when none is newer.
            DateTime mostRecentDate = DateTime.MinValue;
            foreach (XmlNode rssNode in rss)
            {
                XmlNodeList rssSubNodes = rssNode.SelectNodes("./item");
                foreach (XmlNode rssSubNode in rssSubNodes)
                {
                    try
                    {
                        MediaItem mi = new MediaItem();
                        mi.Title = rssSubNode.SelectSingleNode("./title").InnerText;
                        mi.Description = rssSubNode.SelectSingleNode("./description").InnerText;

                        int fileSize = 0;

                        XmlNode enclosure = rssSubNode.SelectSingleNode("./enclosure");
                        if (enclosure != null)
                        {
                            mi.Url = enclosure.Attributes["url"].Value;
                            mi.ContentType = enclosure.Attributes["type"].Value;
                            if (Int32.TryParse(enclosure.Attributes["length"].Value, out fileSize)) { mi.FileSize = fileSize; }
                        }
                        else
                        {
                            //Answers have been given to other programmers that the enclosure doesn't exist.
                            XmlNamespaceManager nsmgr = new XmlNamespaceManager(_xml.NameTable);
                            nsmgr.AddNamespace("media", "http://search.yahoo.com/mrss/");

                            XmlNode content = rssSubNode.SelectSingleNode("./media:content[@type=\"audio/mpeg\"]", nsmgr);
                            if (content != null)
                            {
                                mi.Url = content.Attributes["url"].Value;
                                mi.ContentType = content.Attributes["type"].Value;
                                if (Int32.TryParse(content.Attributes["fileSize"].Value, out fileSize)) { mi.FileSize = fileSize; }
                            }
                        }

                        mi.Link = rssSubNode.SelectSingleNode("./link").InnerText;
                        mi.FeedName = _feedRow.Name;
                        mi.PubDate = FormatDate(rssSubNode.SelectSingleNode("./pubDate").InnerText);

                        // A missing last fetch date counts as MinValue, so every item with a
                        // parseable date counts as new.
                        if (_feedRow.IsLastFetchDateNull()) { _feedRow.LastFetchDate = DateTime.MinValue; }

                        // Only items published after the last fetch are recorded; older ones are
                        // passed over without touching the library.
                        if (mi.PubDate > _feedRow.LastFetchDate)
                        {
                            if (mi.PubDate > mostRecentDate)
                            {
                                mostRecentDate = mi.PubDate; _feedRow.AcceptChanges();
                            }

                            //Only mark items for downloading if the item is not older than the allowed set in settings.
                            mi.Download = mi.PubDate.AddDays((double)Settings.Instance.WaitItemsOlderThan) >= DateTime.Now;

                            // The library is looked up by file name, so an item already on disk is
                            // matched with its feed entry.
                            FeedsDS.MediaItemDTRow mir =  _mediaItemManager.GetMediaItemRow(mi.FileName);

                            if (mir != null)
                            {
                                // A row with RssFeedID 0 is not yet tied to a feed, so it takes
                                // this feed's data; a row already tied to a feed is left
                                // unchanged.
                                if (mir.RssFeedID == 0)
                                {
                                    mir.RssFeedID = _feedRow.RssFeedID;
                                    mir.Url = mi.Url;
                                    mir.RssTitle = mi.Title;
                                    mir.RssDescription = mi.Description;
                                    mir.RssPublishDate = mi.PubDate;
                                    mir.Download = mi.Download;

                                    // A row that already has a file path is never marked for
                                    // download again.
                                    if (!mir.IsFilePathNull()) { mir.Download = false; mi.Download = false; }

                                    mir.AcceptChanges();
                                    Settings.Instance.Feeds.AcceptChanges();
                                }
                            }
                            else
                            {
                                // An item not yet in the library gets a new row linked to this
                                // feed row.
                                Settings.Instance.Feeds.MediaItemDT.AddMediaItemDTRow(mi.FileName, mi.FullPath, mi.Title, mi.Description, mi.PubDate, mi.FileTitle, mi.Duration, mi.Url, false, mi.Download, false, false, mi.FileSize, false, mi.Link, _feedRow);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (_feedRow == null) { Log.Msg("This feed is deleted."); }
                        else { Log.Msg("Item skipped, not feed. Error on item in " + _feedRow.Name + Environment.NewLine + ex.ToString()); }
                    }
                }
            }
            
            // A feed with no stored row has no last fetch date to move. The last fetch date only
            // ever moves forward, to the newest publish date seen in this run.
            if (_feedRow == null) { return; }
            if (_feedRow.LastFetchDate < mostRecentDate) { _feedRow.LastFetchDate = mostRecentDate; }
            _feedRow.AcceptChanges();
        }

        /// <summary>
        /// Get information about the media items.
        /// </summary>
        /// <param name="first">The publish date for the first podcast.</param>
        /// <param name="last">The publish date for the last podcast.</param>
        /// <param name="count">The amount of podcasts.</param>
        public override void ItemsMetaData(out DateTime first, out DateTime last, out int count)
        {
            // With no items, first stays at MaxValue and last at MinValue, so first is later than
            // last.
            first = DateTime.MaxValue;
            last = DateTime.MinValue;
            count = 0;

            XmlNodeList rssSubNodes = _xml.SelectNodes("//channel/item");
            foreach (XmlNode rssSubNode in rssSubNodes)
            {
                count++;
                DateTime pubDate = FormatDate(rssSubNode.SelectSingleNode("./pubDate").InnerText);
                if (first > pubDate) { first = pubDate; }
                if (last < pubDate) { last = pubDate;}
            }
        }
        /// <summary>
        /// Format the .NET parser DateTime from the rss 2.0. date format.
        /// </summary>
        /// <param name="date">Date in.</param>
        /// <returns>The parsed date.</returns>
        private DateTime FormatDate(string date)
        {
            string exact = "ddd, dd MMM yyyy HH:mm:ss zzz";
            // Everything from the last '+' onward is removed, together with the character before
            // it, so a "+0000" offset and its leading space are dropped before parsing.
            int endIndex = date.LastIndexOf('+');
            if (endIndex > 0) { date = date.Substring(0, endIndex - 1); }

            // "r", "S" and "U" are the RFC1123, sortable and universal full patterns of
            // DateTimeFormatInfo.
            string[] formats = {"r", "S", "U"};
            DateTime pubDt;
			
            try
            {
                // The parsers run from loosest to strictest, and each one runs only when the one
                // before it throws.
                pubDt = DateTime.Parse(date, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
            }
            catch { try
            {
                pubDt = DateTime.ParseExact(date, formats, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AdjustToUniversal);
            }
            catch { try
            {
                pubDt = DateTime.ParseExact(date, exact, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AdjustToUniversal);
            }
            catch { try
            {
                string dt = date.Trim();
                // As a last attempt the final three characters, usually a zone name, are replaced
                // with "GMT".
                dt = dt.Remove(dt.Length - 3) + "GMT";
                pubDt = DateTime.Parse(dt);
            }
            catch
            {
                // A date that no parser accepts becomes the current time, so that item counts as
                // newest and is marked for download.
                pubDt = DateTime.Now;
            }}}}

            return pubDt;
        }
        /// <summary>
        /// The name of the feed.
        /// </summary>
        public override string Name()
        {
            XmlNodeList rss = _xml.SelectNodes("//channel/title");
            if (rss.Count > 0)
            {
                return rss[0].InnerText;
            }
            // A feed without a channel title gets an empty name.
            return "";
        }
    } 
}
