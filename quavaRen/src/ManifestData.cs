using System;
using System.Xml.Serialization;

namespace quavaRen
{
    [Serializable]
    public class ManifestData
    {
        [XmlElement("LU")]
        public LocalizedUrl[] NextManifestUrl {get;set;}
        
        [XmlElement("AV")]
        public int AvailableVersion {get;set;}
        
        [XmlElement("FU")]
        public LocalizedUrl[] FileUrl {get;set;}
        
        internal string GetNextManifestUrl(string localeName)
        {
            return getLocalizedUrl(localeName, NextManifestUrl);
        }
        
        internal string GetNextDownloadUrl(string localeName)
        {
            return getLocalizedUrl(localeName, FileUrl);
        }
        
        /// <summary>
        /// An exact locale match wins immediately; otherwise the entry named "default" is returned,
        /// and an empty string if neither exists or the manifest has no such elements.
        /// </summary>
        private string getLocalizedUrl(string localeName, LocalizedUrl[] urls)
        {
            string defaultUrl = "";
            foreach (LocalizedUrl url in urls ?? new LocalizedUrl[0])
            {
                // Checked before the exact match so a later default entry is still remembered
                // while scanning.
                if (url.LocaleName == "default")
                {
                    defaultUrl = url.Url;
                }
                if (url.LocaleName == localeName)
                {
                    return url.Url;
                }
            }
            return defaultUrl;
        }
    }
}
