using System;
using System.IO;
using System.Text;

namespace zalmeTro.Core {
    public class DirectoryOperations {
        private static DirectoryOperations _instance;
        public static DirectoryOperations Instance {
            get {
                if (_instance == null) {
                    _instance = new DirectoryOperations();
                }
                return _instance;
            }
            set { _instance = value; }
        }

        /// <summary>
        /// The name made usable as one folder name: characters that Windows or this system refuse
        /// become '_', trailing dots and spaces go, and a name left empty becomes "_".
        /// </summary>
        public virtual string SafeName(string name) {
            StringBuilder safe = new StringBuilder();
            foreach (char c in name ?? "") {
                bool refused = c < ' ' || "\\/:*?\"<>|".IndexOf(c) >= 0 || Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0;
                safe.Append(refused ? '_' : c);
            }
            string result = safe.ToString().Trim().TrimEnd('.', ' ');
            return result == "" ? "_" : result;
        }

        /// <summary>
        /// Deletes the folder with all it holds; a missing folder is skipped.
        /// </summary>
        public virtual void Delete(string path) {
            if (Directory.Exists(path)) {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// The free bytes of the volume that holds the path, which need not exist yet; 0 for an
        /// empty path or a volume that is not there.
        /// </summary>
        public virtual long FreeSpace(string path) {
            if (string.IsNullOrEmpty(path)) {
                return 0;
            }
            try {
                return new DriveInfo(Path.GetFullPath(path)).AvailableFreeSpace;
            } catch (IOException) {
                return 0;
            }
        }
    }
}
