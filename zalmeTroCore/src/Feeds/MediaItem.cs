using System;

namespace zalmeTro.Core.Feeds
{
    /// <summary>
    /// A media item of a feed, such as one podcast episode.
    /// </summary>
    public class MediaItem
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public string ContentType { get; set; }
        public int FileSize { get; set; }
        public string Link { get; set; }
        public string FeedName { get; set; }
        public DateTime PubDate { get; set; }
        public string FileTitle { get; set; }
        public string Duration { get; set; }
        /// <summary>
        /// Marked for download.
        /// </summary>
        public bool Download { get; set; }
        /// <summary>
        /// Where the downloaded file lies; null until the file is downloaded.
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// The last segment of the Url's path, without a query; items are looked up and queued by it.
        /// </summary>
        public string FileName
        {
            get
            {
                if (Url == null) { return null; }
                string path = Url.Split('?', '#')[0];
                return path.Substring(path.LastIndexOf('/') + 1);
            }
        }
    }
}
