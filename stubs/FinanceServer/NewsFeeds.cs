// Stand-in for the news feeds the app's news sources name (the settings' "news" section): the
// Teleborsa feeds /feed/rss (the Italian items) and /feed/rss/SECTION (those of one section; an
// unknown section is not found), and the Yahoo Finance index /news/rssindex (the items in the
// host's language, as the headlines feed). Each item as those feeds have it: title and HTML
// description in CDATA with HTML-encoded text, the picture (when the item has one) in the
// description and as the enclosure.
using System.Net;

namespace FinanceServer
{
    public static class NewsFeeds
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/{host}/feed/rss", (string host) => Feed(host, "TeleBorsa", FinanceData.Current.News.Where(n => n.Lang == "it")));
            app.MapGet("/{host}/feed/rss/{section}", (string host, string section) =>
                FinanceData.Current.News.Any(n => n.Section == section)
                    ? Feed(host, "TeleBorsa " + section, FinanceData.Current.News.Where(n => n.Lang == "it" && n.Section == section))
                    : Results.NotFound());
            app.MapGet("/{host}/news/rssindex", (string host) =>
            {
                var first = host.Split('.')[0];
                var lang = first.Length == 2 && first != "uk" ? first : "en";
                return Feed(host, "Yahoo Finance", FinanceData.Current.News.Where(n => n.Lang == lang));
            });
        }

        static IResult Feed(string host, string title, IEnumerable<NewsItem> news)
        {
            var items = news.OrderByDescending(n => n.Date).Select(n => "<item><title><![CDATA[" + WebUtility.HtmlEncode(n.Title) + "]]></title><link>"
                + WebUtility.HtmlEncode(n.Link) + "</link><description><![CDATA[" + (n.Image == null ? "" : "<img src=\"" + n.Image + "\" />")
                + "<p>" + WebUtility.HtmlEncode(n.Description) + "</p>]]></description><pubDate>" + n.Date.ToString("r") + "</pubDate>"
                + (n.Image == null ? "" : "<enclosure url=\"" + WebUtility.HtmlEncode(n.Image) + "\" type=\"image/jpeg\" length=\"0\" />") + "</item>\n");
            return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<rss version=\"2.0\"><channel><title>" + title + "</title><link>https://" + host
                + "/</link><description>" + title + "</description>\n" + string.Concat(items) + "</channel></rss>", "application/rss+xml");
        }
    }
}
