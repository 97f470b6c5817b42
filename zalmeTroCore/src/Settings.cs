using System;
using System.Data;
using System.IO;
using System.Xml.Serialization;

namespace zalmeTro.Core
{
    /// <summary>
    /// The program's settings, with the feeds and their media items, kept in AppFolder.
    /// </summary>
    public class Settings
    {
        private const string SettingsFile = "settings.xml";
        private const string FeedsFile = "feeds.xml";
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Settings));
        private static Settings _instance;
        private string _libraryPath;
        private FeedsDS _feeds = new FeedsDS();

        /// <summary>
        /// The data folder for this run (the -root switch); when unset, AppFolder is the
        /// zalmeTro folder in the user's application-data folder.
        /// </summary>
        public static string SessionAppFolder { get; set; }

        /// <summary>
        /// Read from AppFolder on first use, or made with defaults when none are saved; after it is
        /// set to null, the next read loads anew.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Load();
                }
                return _instance;
            }
            set { _instance = value; }
        }

        public string AppFolder
        {
            get
            {
                return string.IsNullOrEmpty(SessionAppFolder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "zalmeTro")
                    : SessionAppFolder;
            }
        }

        /// <summary>
        /// Where downloaded media go; ends with a separator (default: Library in AppFolder).
        /// </summary>
        public string LibraryPath
        {
            get { return _libraryPath ?? Path.Combine(AppFolder, "Library") + Path.DirectorySeparatorChar; }
            set { _libraryPath = value; }
        }

        public string PlayerPath { get; set; } = "";
        /// <summary>MB that one sync may copy to the player; 0: no limit.</summary>
        public int CopyLimit { get; set; }
        /// <summary>MB that one sync may download into the library; 0: no limit.</summary>
        public int LibraryLimit { get; set; }
        public bool HasRunWizard { get; set; }
        public int Bitrate { get; set; }
        public bool Resample { get; set; }
        public int Speed { get; set; }
        /// <summary>
        /// Items published within this many days are marked for download.
        /// </summary>
        public decimal WaitItemsOlderThan { get; set; } = 3;

        [XmlIgnore]
        public FeedsDS Feeds
        {
            get { return _feeds; }
        }

        private static Settings Load()
        {
            Settings settings = new Settings();
            string file = Path.Combine(settings.AppFolder, SettingsFile);
            if (File.Exists(file))
            {
                using (Stream stream = File.OpenRead(file))
                {
                    settings = (Settings)Serializer.Deserialize(stream);
                }
            }
            string feeds = Path.Combine(settings.AppFolder, FeedsFile);
            if (File.Exists(feeds))
            {
                settings.Feeds.ReadXml(feeds, XmlReadMode.IgnoreSchema);
            }
            return settings;
        }

        /// <summary>
        /// Writes the settings, feeds and media items into AppFolder.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(AppFolder);
            using (Stream stream = File.Create(Path.Combine(AppFolder, SettingsFile)))
            {
                Serializer.Serialize(stream, this);
            }
            Feeds.WriteXml(Path.Combine(AppFolder, FeedsFile));
        }
    }
}
