/*
 * Every member is a settable property; the date appears twice, as the strings Data and Ora and as
 * DateTimePubblicazione, and nothing here keeps them in step.
 */
using System;

namespace vStock.Common.Entities
{
    /// <summary>
    /// A news item read from an RSS feed.
    /// </summary>
    public class RssItem
    {
        public string Fonte { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Data { get; set; }
        public string Ora { get; set; }
        public DateTime DateTimePubblicazione { get; set; }
        public Uri Url { get; set; }
        public string ImageLink { get; set; }
        public bool ImageLinkVisible { get; set; }
        public bool BannerGMSIsVisible { get; set; }
        public bool BannerHMSIsVisible { get; set; }
    }
}
