/*
 * Holds the program's feeds and media items as a typed DataSet in memory: two tables linked by
 * RssFeedID, with row classes whose properties read and write columns by name. The table classes
 * override GetRowType and NewRowFromBuilder, so every row they create, add, select or return as a
 * child is of the typed row class, and the casts elsewhere hold. Feed ids come from an
 * auto-increment starting at 1, and media items default to RssFeedID 0, so an item can exist
 * without a feed, and its parent lookup then gives null.
 */
using System;
using System.Data;

namespace zalmeTro.Core
{
    /// <summary>
    /// The stored feeds and their media items.
    /// </summary>
    public class FeedsDS : DataSet
    {
        /// <summary>
        /// The relation's name, used both to create it and to look up parent and child rows through
        /// it.
        /// </summary>
        private const string FeedMediaItems = "FeedsDT_MediaItemDT";
        private readonly FeedsDTDataTable _feedsDT = new FeedsDTDataTable();
        private readonly MediaItemDTDataTable _mediaItemDT = new MediaItemDTDataTable();

        public FeedsDS()
        {
            DataSetName = "FeedsDS";
            Tables.Add(_feedsDT);
            Tables.Add(_mediaItemDT);
            // No constraint: a media item whose RssFeedID is 0 belongs to no feed.
            Relations.Add(new DataRelation(FeedMediaItems, _feedsDT.Columns["RssFeedID"], _mediaItemDT.Columns["RssFeedID"], false));
        }

        public FeedsDTDataTable FeedsDT
        {
            get { return _feedsDT; }
        }

        public MediaItemDTDataTable MediaItemDT
        {
            get { return _mediaItemDT; }
        }

        public class FeedsDTDataTable : DataTable
        {
            public FeedsDTDataTable()
            {
                TableName = "FeedsDT";
                // The table fills the id itself: the first added feed gets 1 and the next gets 2,
                // so no feed has id 0.
                DataColumn id = Columns.Add("RssFeedID", typeof(int));
                id.AutoIncrement = true;
                id.AutoIncrementSeed = 1;
                Columns.Add("Name", typeof(string));
                Columns.Add("Url", typeof(string));
                Columns.Add("LastFetchDate", typeof(DateTime));
                Columns.Add("FeedOrder", typeof(int));
                // As the key, the id must be unique, and Rows.Find can look a feed up by it.
                PrimaryKey = new DataColumn[] { id };
            }

            public FeedsDTRow AddFeedsDTRow(string name, string url, DateTime lastFetchDate)
            {
                // null in the first place lets the auto-increment choose the id; FeedOrder is not
                // passed and stays null.
                return (FeedsDTRow)Rows.Add(null, name, url, lastFetchDate);
            }

            /// <summary>
            /// These two overrides make the table build FeedsDTRow rows, which the cast in
            /// AddFeedsDTRow and the typed foreach over Select results rely on.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(FeedsDTRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new FeedsDTRow(builder);
            }
        }

        public class MediaItemDTDataTable : DataTable
        {
            public MediaItemDTDataTable()
            {
                TableName = "MediaItemDT";
                Columns.Add("FileName", typeof(string));
                Columns.Add("FilePath", typeof(string));
                Columns.Add("RssTitle", typeof(string));
                Columns.Add("RssDescription", typeof(string));
                Columns.Add("RssPublishDate", typeof(DateTime));
                Columns.Add("FileTitle", typeof(string));
                Columns.Add("Duration", typeof(string));
                Columns.Add("Url", typeof(string));
                Columns.Add("Played", typeof(bool));
                Columns.Add("Download", typeof(bool));
                Columns.Add("Copied", typeof(bool));
                Columns.Add("Deleted", typeof(bool));
                Columns.Add("FileSize", typeof(int));
                Columns.Add("Kept", typeof(bool));
                Columns.Add("Link", typeof(string));
                // The default 0 matches no feed, since feed ids start at 1.
                Columns.Add("RssFeedID", typeof(int)).DefaultValue = 0;
            }

            public MediaItemDTRow AddMediaItemDTRow(string fileName, string filePath, string rssTitle, string rssDescription,
                DateTime rssPublishDate, string fileTitle, string duration, string url, bool played, bool download,
                bool copied, bool deleted, int fileSize, bool kept, string link, FeedsDTRow parentFeedsDTRow)
            {
                // Values go in column order, so the arguments must follow the column list above. A
                // null parent passes null for RssFeedID, which the table fills with the default 0.
                return (MediaItemDTRow)Rows.Add(fileName, filePath, rssTitle, rssDescription, rssPublishDate, fileTitle,
                    duration, url, played, download, copied, deleted, fileSize, kept, link,
                    parentFeedsDTRow == null ? null : (object)parentFeedsDTRow.RssFeedID);
            }

            protected override Type GetRowType()
            {
                return typeof(MediaItemDTRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MediaItemDTRow(builder);
            }
        }

        public class FeedsDTRow : DataRow
        {
            internal FeedsDTRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int RssFeedID
            {
                // Read-only, as the table assigns the id.
                get { return (int)this["RssFeedID"]; }
            }

            public string Name
            {
                get { return (string)this["Name"]; }
                set { this["Name"] = value; }
            }

            public string Url
            {
                get { return (string)this["Url"]; }
                set { this["Url"] = value; }
            }

            public DateTime LastFetchDate
            {
                // Casting DBNull throws InvalidCastException, so call IsLastFetchDateNull before
                // reading this.
                get { return (DateTime)this["LastFetchDate"]; }
                set { this["LastFetchDate"] = value; }
            }

            public bool IsLastFetchDateNull()
            {
                return IsNull("LastFetchDate");
            }

            public MediaItemDTRow[] GetMediaItemDTRows()
            {
                // The array cast holds because the child table's GetRowType makes GetChildRows
                // return an array of MediaItemDTRow; a feed with no items gives an empty array.
                return (MediaItemDTRow[])GetChildRows(FeedMediaItems);
            }
        }

        public class MediaItemDTRow : DataRow
        {
            internal MediaItemDTRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string FilePath
            {
                // Reading this while the column holds DBNull throws; check IsFilePathNull first,
                // as the item list does, or filter on FilePath as Sync does.
                get { return (string)this["FilePath"]; }
                set { this["FilePath"] = value; }
            }

            public bool IsFilePathNull()
            {
                return IsNull("FilePath");
            }

            public string RssTitle
            {
                get { return (string)this["RssTitle"]; }
                set { this["RssTitle"] = value; }
            }

            public string RssDescription
            {
                set { this["RssDescription"] = value; }
            }

            public DateTime RssPublishDate
            {
                get { return (DateTime)this["RssPublishDate"]; }
                set { this["RssPublishDate"] = value; }
            }

            public string Url
            {
                get { return (string)this["Url"]; }
                set { this["Url"] = value; }
            }

            public bool Download
            {
                // Throws on DBNull like the other getters, so a row added without a Download value
                // cannot be read here.
                get { return (bool)this["Download"]; }
                set { this["Download"] = value; }
            }

            public int RssFeedID
            {
                // The parent lookup goes through this column, so setting another feed's id moves
                // the item to that feed.
                get { return (int)this["RssFeedID"]; }
                set { this["RssFeedID"] = value; }
            }

            /// <summary>
            /// The feed that the item belongs to, or null.
            /// </summary>
            public FeedsDTRow FeedsDTRow
            {
                // GetParentRow follows the relation by RssFeedID, so an id of 0, or one that no
                // feed row holds, yields null.
                get { return (FeedsDTRow)GetParentRow(FeedMediaItems); }
            }
        }
    }
}
