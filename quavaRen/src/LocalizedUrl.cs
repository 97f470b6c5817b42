/*
 * Pairs a locale name with a URL for XML serialization; manifest XML must use the short element
 * names LN and U.
 */
using System;
using System.Xml.Serialization;

namespace quavaRen
{
    [Serializable]
    public class LocalizedUrl
    {
        public LocalizedUrl()
        {}

        public LocalizedUrl(string locale, string url)
        {
            LocaleName = locale;
            Url = url;
        }

        [XmlElement("LN")]
        public string LocaleName { get; set; }

        [XmlElement("U")]
        public string Url { get; set; }
    }
}
