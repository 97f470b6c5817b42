/*
 * Finds media item rows by file name in the feed tables held by Settings.Instance. The table
 * references and DirectoryOperations are read into fields once, when the instance is constructed.
 */
using System;
using quavaRen;

namespace zalmeTro.Core {
    public class MediaItemManager {

        private static MediaItemManager _instance;
        public static MediaItemManager Instance {
            get {
                if (_instance == null) {
                    _instance = new MediaItemManager();
                }
                return _instance;
            }
            set { MediaItemManager._instance = value; }
        }

        FeedsDS.FeedsDTDataTable _feeds = Settings.Instance.Feeds.FeedsDT;
        FeedsDS.MediaItemDTDataTable _mediaItems = Settings.Instance.Feeds.MediaItemDT;

        DirectoryOperations Directory = DirectoryOperations.Instance;

        public MediaItemManager() {

        }
        public virtual FeedsDS.MediaItemDTRow GetMediaItemRow(string fileName) {
            // Single quotes are doubled for the Select filter and null becomes an empty name, e.g.
            // O'Brien.mp3 gives FileName='O''Brien.mp3'.
            FeedsDS.MediaItemDTRow[] rows = (FeedsDS.MediaItemDTRow[])_mediaItems.Select("FileName='" + (fileName ?? "").Replace("'", "''") + "'");
            if (rows.Length > 0) {
                // Duplicates are only logged; the first row in Select's order is still returned.
                if (rows.Length > 1) {
                    Log.Msg("There are " + rows.Length.ToString() + " media items with the same file name:" + fileName);
                }
                return rows[0];
            }
            // No matching row gives null.
            return null;
        }
    }
}
