/*
 * Puts File operations behind virtual instance methods, reached through a lazily created singleton
 * whose setter lets a subclass take over for every caller of Instance. Most methods pass straight
 * to System.IO.File and let its exceptions reach the caller; Delete, Exists and GetSize check or
 * catch first.
 */
using System.IO;

namespace zalmeTro.Core {
    public class FileOperations {
        private static FileOperations _instance;
        public static FileOperations Instance {
            get {
                if (_instance == null) {
                    _instance = new FileOperations();
                }
                return FileOperations._instance;
            }
            // Setting null makes the next read of Instance build a fresh FileOperations.
            set { _instance = value; }
        }

        public virtual void Copy(string from, string to, bool overwrite) {
            System.IO.File.Copy(from, to, overwrite);
        }
        public virtual void Copy(string from, string to) {
            // Overwrite defaults to false, so File.Copy throws if the target already exists.
            Copy(from, to, false);
        }

        public virtual void Delete(string file) {
            // A missing file is left alone and no exception is raised.
            if (File.Exists(file)) {
                System.IO.File.Delete(file);
            }
        }

        public virtual bool Exists(string fileName) {
            try {
                return File.Exists(fileName);
            } catch {
                return false;
            }
        }

        public virtual long FileSize(string fileName) {
            // FileInfo.Length throws for a missing file, unlike GetSize below, which returns 0.
            FileInfo f = new FileInfo(fileName);
            return f.Length;
        }

        public virtual string[] ReadAllLines(string fileName) {
            return File.ReadAllLines(fileName);
        }

        public virtual void WriteAllLines(string fileName, string[] lines) {
            System.IO.File.WriteAllLines(fileName, lines);
        }
        public virtual void AppendAllText(string fileName, string text) {
            System.IO.File.AppendAllText(fileName, text);
        }
        public virtual string ReadAllText(string fileName) {
            return System.IO.File.ReadAllText(fileName);
        }
        public virtual void WriteAllText(string fileName, string text) {
            System.IO.File.WriteAllText(fileName, text);
        }

        public virtual void Move(string from, string to) {
            File.Move(from, to);
        }

        internal long GetSize(string fullPath) {
            if (File.Exists(fullPath)) {
                FileInfo f = new FileInfo(fullPath);
                return f.Length;
            }
            // An empty existing file also gives 0, so callers cannot tell it from a missing one.
            return 0;
        }
    }
}
