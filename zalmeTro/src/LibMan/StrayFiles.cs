using System;
using System.Collections.Generic;
using System.IO;
using quavaRen;
using zalmeTro.Core;

namespace zalmeTro.LibMan
{
    /// <summary>
    /// The files in the library folder that no media item names.
    /// </summary>
    internal class StrayFiles
    {
        private readonly string _libraryPath;

        internal StrayFiles(string libraryPath)
        {
            _libraryPath = libraryPath;
        }

        /// <summary>
        /// Removes the files under the library folder that no media item's FilePath names; a
        /// library folder that does not exist yet is skipped.
        /// </summary>
        internal void Clean()
        {
            if (!Directory.Exists(_libraryPath)) { return; }

            HashSet<string> known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (FeedsDS.MediaItemDTRow row in Settings.Instance.Feeds.MediaItemDT.Rows)
            {
                if (!row.IsFilePathNull()) { known.Add(Path.GetFullPath(row.FilePath)); }
            }
            foreach (string file in Directory.GetFiles(_libraryPath, "*", SearchOption.AllDirectories))
            {
                if (!known.Contains(Path.GetFullPath(file)))
                {
                    Log.Msg("Removing stray file " + file);
                    FileOperations.Instance.Delete(file);
                }
            }
        }
    }
}
