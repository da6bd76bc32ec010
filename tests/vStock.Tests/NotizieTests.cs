/*
 * Checks the news view model and page against the items in FinanceData.Current.News. Feed picks a
 * source's items by its URL, and Expected tags each with the source's description and merges them
 * newest first. The tests compare that list to what NotizieViewModel loads, either through a new
 * view model (Leggi) or through the phone and App.NotizieViewModel. Items and cultures the tests
 * add or change are shared by later tests, so finally blocks undo them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using FinanceServer;
using vStock.Common.Entities;
using vStock.ViewModels;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The news page: the sources' feeds merged newest first, the items as shown, the article, a feed that fails.</summary>
    [Collection("server")]
    public class NotizieTests
    {
        /// <summary>
        /// Each URL selects a different slice in Feed: any Italian item, Italian items whose
        /// Section equals the URL's last segment, or English items.
        /// </summary>
        static readonly FonteNewsEnt Notizie = new FonteNewsEnt { Key = "teleborsa1", Descrizione = "TeleBorsa News", Url = "https://www.teleborsa.it/feed/rss" };
        static readonly FonteNewsEnt Banche = new FonteNewsEnt { Key = "teleborsa2", Descrizione = "TeleBorsa Banche", Url = "https://www.teleborsa.it/feed/rss/banche" };
        static readonly FonteNewsEnt Yahoo = new FonteNewsEnt { Key = "yahoo1", Descrizione = "Yahoo Finance News", Url = "https://finance.yahoo.com/news/rssindex" };

        /// <summary>The data's items a source's feed serves: Yahoo's in English, Teleborsa's in Italian, of the section its URL names.</summary>
        static IEnumerable<NewsItem> Feed(FonteNewsEnt f) => FinanceData.Current.News.Where(n => f.Url.EndsWith("rssindex") ? n.Lang == "en"
            : n.Lang == "it" && (f.Url.EndsWith("/feed/rss") || f.Url.EndsWith("/" + n.Section))).OrderByDescending(n => n.Date);

        /// <summary>Each source's items as "source: title", merged newest first.</summary>
        static List<(string Title, NewsItem Item)> Expected(IEnumerable<FonteNewsEnt> fonti) =>
            fonti.SelectMany(f => Feed(f).Select(n => (f.Descrizione + ": " + n.Title, n))).OrderByDescending(e => e.n.Date).ToList();

        /// <summary>
        /// Uses a new view model rather than the app's, so the app's source list stays as it was;
        /// NotizieList is read only after the load is awaited.
        /// </summary>
        static async Task<IList<RssItem>> Leggi(params FonteNewsEnt[] fonti)
        {
            var vm = new NotizieViewModel { FontiList = new FontiNewsList() };
            vm.FontiList.AddRange(fonti);
            await vm.VisualizzaNotizie();
            return vm.NotizieList;
        }

        [Fact]
        public void TheNewsFromTheMenuOpenTheArticleAndRefreshReloads()
        {
            var phone = TestData.Phone();
            phone.Run("tap btnSalta");
            phone.Run("menu");
            var screen = phone.Run("tap News");
            // Built from the sources the app itself chose at start, so the expectation follows
            // whatever list it loaded.
            var expected = Expected(App.NotizieViewModel.FontiList);
            Assert.NotEmpty(expected);
            Assert.Equal(expected.Select(e => e.Title), App.NotizieViewModel.NotizieList.Select(n => n.Title));
            // The row's date uses the "r" (RFC1123) pattern.
            Assert.Contains("row 1: " + expected[0].Title + " | " + expected[0].Item.Description + " | " + expected[0].Item.Date.ToString("r"), screen);
            Assert.Contains("(web page " + expected[0].Item.Link + ") (zoomable)", phone.Run("tap row 1"));
            phone.Run("back");

            // The refresh reads the sources again, here an Italian user's two and Yahoo's: merged newest first up to
            // 100, the titles HTML-encoded in the feed, the descriptions after the picture, the picture the enclosure.
            var fonti = new[] { Notizie, Banche, Yahoo };
            App.NotizieViewModel.FontiList = new FontiNewsList();
            App.NotizieViewModel.FontiList.AddRange(fonti);
            // These items have no section, so only the general feed serves them; 120 of them plus
            // the existing items take the merge past the 100 kept.
            var molte = Enumerable.Range(1, 120).Select(i => new NewsItem { Lang = "it", Date = new DateTime(2025, 1, 1).AddHours(i), Title = "Notizia " + i, Description = "-", Link = "https://www.teleborsa.it/n" + i, Symbols = new string[0] }).ToList();
            FinanceData.Current.News.AddRange(molte);
            try
            {
                screen = phone.Run("tap Refresh");
                var attese = Expected(fonti).Take(100).ToList();
                // Makes sure an encoded title is among the first 100, so the decoding is actually
                // checked.
                Assert.Contains(attese, e => e.Title.EndsWith("sull'utile"));
                // ImageLinkVisible is expected true exactly when the item has an image.
                Assert.Equal(attese.Select(e => (e.Title, e.Item.Description, e.Item.Image, e.Item.Image != null)),
                    App.NotizieViewModel.NotizieList.Select(n => (n.Title, n.Description, n.ImageLink, n.ImageLinkVisible)));
                // The hundredth row is the last one kept after the cap.
                Assert.Contains("row 100: " + attese[99].Title + " | ", screen);
            }
            finally { FinanceData.Current.News.RemoveAll(molte.Contains); }
        }

        [Fact]
        public async Task AFeedThatFailsLeavesTheOthers()
        {
            // A source whose feed fails; placing it both before and after Yahoo checks that no
            // failure drops Yahoo's items.
            var nessuna = new FonteNewsEnt { Key = "x", Descrizione = "Nessuna", Url = "https://www.teleborsa.it/feed/rss/nessuna" };
            Assert.Equal(Expected(new[] { Yahoo }).Select(e => e.Title), (await Leggi(nessuna, Yahoo, nessuna)).Select(n => n.Title));
        }

        [Fact]
        public async Task TheFeedsEnglishDatesSortWhateverThePhonesLanguage()
        {
            // Spanish (Uruguay) reads "Mar" as no month: the newest item, of March, must still come first.
            var marzo = new NewsItem { Lang = "en", Date = new DateTime(2026, 3, 10, 8, 0, 0, DateTimeKind.Utc), Title = "March", Description = "-", Link = "https://finance.yahoo.com/news/march", Symbols = new string[0] };
            // The culture is process-wide and the data is shared, so both are restored in finally.
            var saved = CultureInfo.CurrentCulture;
            FinanceData.Current.News.Add(marzo);
            try
            {
                // The load starts under es-UY, where "Mar" is no month name.
                CultureInfo.CurrentCulture = new CultureInfo("es-UY");
                Assert.Equal(Expected(new[] { Yahoo }).Select(e => e.Title), (await Leggi(Yahoo)).Select(n => n.Title));
            }
            finally { CultureInfo.CurrentCulture = saved; FinanceData.Current.News.Remove(marzo); }
        }
    }
}
