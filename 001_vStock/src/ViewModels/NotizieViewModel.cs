/*
 * Loads news from RSS feeds, merges their items into one newest-first list of at most 100 entries
 * and exposes it for data binding, together with commands to refresh the list and to open one item
 * in a detail page. Inizializza has to run before VisualizzaNotizie, because loading reads
 * FontiList. For each source, GetStringAsync downloads the feed and GetBlogList turns its item
 * elements into RssItem objects, using PulisciHtml for descriptions, CheckDate for dates and
 * CercaImmagini for pictures. After merging, each item gets its image visibility, an https image
 * link and, among the first eleven items, alternating banner flags.
 */
using System;
using System.Text;
using System.Net.Http;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml.Linq;
using System.Linq;
using System.Net;
using System.Collections;
using System.IO;

using Xamarin.Auth;
using Xamarin.Forms;

using PCLStorage;
using Newtonsoft.Json;

using Plugin.Settings;
using Plugin.Settings.Abstractions;

using vStock.Common;
using vStock.Common.Entities;
using vStock.Views;

namespace vStock.ViewModels
{
    /// <summary>
    /// View model behind the news page; the detail page it opens uses this same instance as binding
    /// context, so both pages share DettaglioNotiziaLink.
    /// </summary>
    public class NotizieViewModel : BaseModel
    {
        /// <summary>
        /// URL of the source being fetched in the current loop pass; each source overwrites it.
        /// </summary>
        private string _url;
        private IList<RssItem> _notizieList;
        /// <summary>
        /// Replaced by a new page on every call to ApriDettaglioNotizia.
        /// </summary>
        private DettaglioNotiziaPage _dettaglioNotiziaPage = null;
        private string _dettaglioNotiziaLink;
        /// <summary>
        /// Fifteen seconds, used both as the HttpClient timeout and as the cutoff that WithTimeout
        /// applies to each feed download.
        /// </summary>
        private TimeSpan newsTimeout = new TimeSpan(0, 0, 15);

        public NotizieViewModel()
        {
            this.ApriDettaglioNotiziaCommand = new AsyncCommand<string>(ApriDettaglioNotizia, CanApriDettaglioNotizia);
            // The refresh command's guard returns false while BusyRunning is set, so it can be
            // refused while a load is in progress.
            this.AggiornaDatiCommand = new AsyncCommand(AggiornaDati, CanAggiornaDatiCommand);
        }

        public async override Task Inizializza()
        {
            // Built-in sources are used when the global settings are missing, have no source list,
            // or have an empty one.
            if (vStock.Common.Global.GlobalSettings == null ||
                vStock.Common.Global.GlobalSettings.FontiNewsList == null ||
                vStock.Common.Global.GlobalSettings.FontiNewsList.Count() == 0)
            {
                // Two Italian-language default feeds, each with a key, a display name that is
                // later prefixed to every headline, a URL and a language code.
                FontiList = new FontiNewsList();
                FontiList.Add(new FonteNewsEnt() { Key = "teleborsa1", Descrizione = "TeleBorsa News", Url = "https://www.teleborsa.it/feed/rss", Language = "it" });
                FontiList.Add(new FonteNewsEnt() { Key = "teleborsa2", Descrizione = "TeleBorsa Banche", Url = "https://www.teleborsa.it/feed/rss/banche", Language = "it" });
            }
            else
            {
                this.FontiList = vStock.Common.Global.GlobalSettings.FontiNewsList;
            }
        }

        public NotiziePage View { get; set; }

        public FontiNewsList FontiList { get; set; }

        /// <summary>
        /// Its setter raises change notification, but VisualizzaNotizie writes the backing field
        /// directly and notifies once at the end, so bindings see only the finished list.
        /// </summary>
        public IList<RssItem> NotizieList
        {
            get { return _notizieList; }
            set
            {
                _notizieList = value;
                NotifyPropertyChanged(nameof(NotizieList));
            }
        }

        public async Task VisualizzaNotizie()
        {
            List<CodiceDescr> listaFonti = new List<CodiceDescr>();
            this.BusyRunning = true;
            StatusBarText = "";

            Stream rssStream = null;

            // Only the first five configured sources are read; any others are ignored.
            listaFonti = FontiList.Take(5).Select(f => new CodiceDescr() { Codice = f.Key, Descrizione = f.Descrizione, Url = f.Url.ToString() }).ToList();
            int i = 0;
            // Starts an empty list on each load, so a refresh replaces the old items instead of
            // adding to them.
            _notizieList = new List<RssItem>();

            foreach (CodiceDescr cd in listaFonti)
            {
                i++;
                _url = cd.Url;
                var handler = new HttpClientHandler();

                using (var httpClient = new HttpClient(handler, false))
                {
                    httpClient.Timeout = newsTimeout;
                    try
                    {
                        // A null result means the 15-second cutoff passed before a response
                        // arrived, and the source adds nothing. A failed request faults the task,
                        // and the catch below skips that source.
                        rssStream = await GetStringAsync(vStock.Common.Global.MapUrl(_url));
                        if (rssStream != null)
                        {
                            // The using block disposes the stream after parsing. Null is passed as
                            // the second stream, so GetBlogList can only fall back to loading the
                            // URL directly.
                            using (rssStream)
                                _notizieList = _notizieList.Concat(GetBlogList(rssStream, null, cd).ToList()).ToList();
                        }
                    }
                    catch (Exception ex)
                    {
                        continue;
                    }
                }
            }

            // Items with no pubDate have DateTime.MinValue, and unparseable dates come out near
            // it, so both sort after every dated item before the cut to 100.
            _notizieList = _notizieList.OrderByDescending(f => f.DateTimePubblicazione).Take(100).ToList();
            for (int j = 0; j < _notizieList.Count; j++)
            {
                // An empty or null image link hides the image; a present one is shown and moved to
                // https.
                if (!string.IsNullOrEmpty(_notizieList.ElementAt(j).ImageLink))
                {
                    _notizieList.ElementAt(j).ImageLinkVisible = true;
                    _notizieList.ElementAt(j).ImageLink = ReplaceHttp(_notizieList.ElementAt(j).ImageLink);
                }
                else
                {
                    _notizieList.ElementAt(j).ImageLinkVisible = false;
                }

                // Indexes 0 to 10 are checked, and the odd ones (1, 3, 5, 7, 9) get a banner, so
                // at most five banners appear. Only the flag matching the global banner type is
                // set true, and the other is cleared.
                if (j <= 10 && vStock.Common.Global.ShowBanner)
                {
                    if (vStock.Common.Global.TipoBanner == Common.Global.TipoBannerEnum.GMS)
                    {
                        _notizieList.ElementAt(j).BannerGMSIsVisible = (j % 2 == 1);
                        _notizieList.ElementAt(j).BannerHMSIsVisible = false;
                    }
                    else
                    {
                        _notizieList.ElementAt(j).BannerHMSIsVisible = (j % 2 == 1);
                        _notizieList.ElementAt(j).BannerGMSIsVisible = false;
                    }
                }              
            }

            // One notification after all flags are set makes the UI re-read the finished list.
            NotifyPropertyChanged(nameof(NotizieList));

            this.BusyRunning = false;
        }

        /// <summary>
        /// Returns the response stream, not a string. It issues a GET with default credentials
        /// through the Begin/End pattern, and the continuation turns the response into its stream.
        /// WithTimeout caps the wait at newsTimeout and gives null when the cutoff wins. If the
        /// request fails, reading t.Result inside the continuation throws, and that fault reaches
        /// the caller's await.
        /// </summary>
        public Task<Stream> GetStringAsync(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.UseDefaultCredentials = true;
            request.Method = "GET";
            return

                Task.Factory.FromAsync<WebResponse>(request.BeginGetResponse, asyncResult => request.EndGetResponse(asyncResult), null)
                .ContinueWith(t => ReadStreamFromResponse(t.Result))
                .WithTimeout(newsTimeout);
        }
        /// <summary>
        /// The caller owns the returned stream and disposes it through its using block.
        /// </summary>
        private Stream ReadStreamFromResponse(WebResponse wr)
        {
            UTF8Encoding utfEncoding = new UTF8Encoding();

            return wr.GetResponseStream();
        }

        /// <summary>
        /// Makes up to three attempts, each tried only when the earlier ones gave null or no items:
        /// the first stream, the second stream, then loading the mapped URL itself through
        /// XElement.Load. If all fail it returns null, and the caller's ToList on null throws,
        /// which its catch treats as a skipped source.
        /// </summary>
        private List<RssItem> GetBlogList(Stream blogRSSData1, Stream blogRSSData2, CodiceDescr cd)
        {
            List<RssItem> res = new List<RssItem>();
            try
            {
                if (blogRSSData1 != null)
                {
                    // Descendants finds item elements at any depth. Titles get the source's
                    // description as a prefix, as in "Source: headline". For the image, the
                    // enclosure url attribute is tried first, then an image element, then a text
                    // scan of the raw item XML.
                    res = XElement.Load(blogRSSData1).Descendants("item")
                            .Select(blog =>
                            new RssItem
                            {
                                Fonte = cd.Codice,
                                Url = blog.Element("link") != null ? new Uri(blog.Element("link").Value) : null,
                                Title = cd.Descrizione + ": " + (blog.Element("title") != null ? WebUtility.HtmlDecode(blog.Element("title").Value) : ""),
                                Description = blog.Element("description") != null ? PulisciHtml(WebUtility.HtmlDecode(blog.Element("description").Value)) : "",
                                Data = blog.Element("pubDate") != null ? blog.Element("pubDate").Value : "",
                                DateTimePubblicazione = blog.Element("pubDate") != null ? (CheckDate(blog.Element("pubDate").Value)) : DateTime.MinValue,
                                ImageLink = (blog.Element("enclosure") != null && blog.Element("enclosure").Attribute("url") != null) ? blog.Element("enclosure").Attribute("url").Value : ((blog.Element("image") != null) ? CercaImmagini(blog.Element("image"), blog.ToString()) : CercaImmagini(blog.ToString()))
                            }).ToList();
                }
            }
            catch (Exception ex)
            {
                // Null marks the failure so the fallback attempts below run.
                res = null;
            }

            if (res == null || res.Count() == 0)
            {
                try
                {
                    if (blogRSSData2 != null)
                    {
                        res = XElement.Load(blogRSSData2).Descendants("item")
                                .Select(blog =>
                                new RssItem
                                {
                                    Fonte = cd.Codice,
                                    Url = blog.Element("link") != null ? new Uri(blog.Element("link").Value) : null,
                                    Title = cd.Descrizione + ": " + (blog.Element("title") != null ? WebUtility.HtmlDecode(blog.Element("title").Value) : ""),
                                    Description = blog.Element("description") != null ? PulisciHtml(WebUtility.HtmlDecode(blog.Element("description").Value)) : "",
                                    Data = blog.Element("pubDate") != null ? blog.Element("pubDate").Value : "",
                                    DateTimePubblicazione = blog.Element("pubDate") != null ? (CheckDate(blog.Element("pubDate").Value)) : DateTime.MinValue,
                                    ImageLink = blog.Element("enclosure") != null ? blog.Element("enclosure").Attribute("url").Value : ((blog.Element("image") != null) ? CercaImmagini(blog.Element("image"), blog.ToString()) : CercaImmagini(blog.ToString()))
                                }).ToList();
                    }
                }
                catch (Exception ex)
                {

                }
            }

            if (res == null || res.Count() == 0)
            {
                try
                {
                    // With a string argument, XElement.Load fetches and parses the document at
                    // that URI synchronously.
                    res = XElement.Load(vStock.Common.Global.MapUrl(cd.Url)).Descendants("item")
                            .Select(blog =>
                            new RssItem
                            {
                                Fonte = cd.Codice,
                                Url = blog.Element("link") != null ? new Uri(blog.Element("link").Value) : null,
                                Title = cd.Descrizione + ": " + (blog.Element("title") != null ? WebUtility.HtmlDecode(blog.Element("title").Value) : ""),
                                Description = blog.Element("description") != null ? PulisciHtml(WebUtility.HtmlDecode(blog.Element("description").Value)) : "",
                                Data = blog.Element("pubDate") != null ? blog.Element("pubDate").Value : "",
                                DateTimePubblicazione = blog.Element("pubDate") != null ? (CheckDate(blog.Element("pubDate").Value)) : DateTime.MinValue,
                                ImageLink = blog.Element("enclosure") != null ? blog.Element("enclosure").Attribute("url").Value : ((blog.Element("image") != null) ? CercaImmagini(blog.Element("image"), blog.ToString()) : CercaImmagini(blog.ToString())),
                            }).ToList();
                    }
                catch (Exception ex)
                {

                }
            }

            return res;
        }

        private DateTime CheckDate(string dateTime)
        {
            DateTime ret = DateTime.MinValue;
            if (dateTime == null || dateTime == "")
                return DateTime.MinValue;

            // RSS dates carry a leading weekday, for example "Mon, 02 Jan ...", in English whatever
            // the phone's language, so they are read in the invariant culture. If the full string
            // does not parse, everything up to and including the comma is cut and parsing is tried
            // again. If both attempts fail, the result is MinValue.
            if (!DateTime.TryParse(dateTime, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out ret))
            {
                // Rimuovo il giorno della settimana
                int ix = dateTime.IndexOf(",");
                // A string with no comma is left as MinValue after the failed first parse.
                if (ix > -1)
                {
                    dateTime = dateTime.Substring(ix + 1);
                    DateTime.TryParse(dateTime, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out ret);
                }
            }

            // A parsed offset such as "+0000" yields a Local-kind value that ToLocalTime leaves as
            // is. Strings without a zone are Unspecified and are treated as UTC, then shifted to
            // the phone's time zone.
            return ret.ToLocalTime();
        }

        private string PulisciHtml(string paragrafo)
        {
            int ix = -1;
            int ixFin = 0;
            // Drops everything up to and including the first ">" after the first "img", so "<img
            // src='a.jpg'/>Text" becomes "Text". If no ">" follows, Substring(0) keeps the whole
            // string.
            ix = paragrafo.IndexOf("img");
            if (ix > -1)
            {
                ixFin = paragrafo.IndexOf(">", ix);
                paragrafo = paragrafo.Substring(ixFin + 1);
            }

            // Removes a fixed set of tags and maps some numeric entities. Since HtmlDecode has
            // already run, these entities remain only where the feed escaped them twice.
            paragrafo = paragrafo.Replace("]]", "");
            paragrafo = paragrafo.Replace("<br>", "");
            paragrafo = paragrafo.Replace("<br/>", "");
            paragrafo = paragrafo.Replace("</br>", "");
            paragrafo = paragrafo.Replace("<a>", "");
            paragrafo = paragrafo.Replace("</a>", "");
            paragrafo = paragrafo.Replace("<b>", "");
            paragrafo = paragrafo.Replace("<b/>", "");
            paragrafo = paragrafo.Replace("</b>", "");
            paragrafo = paragrafo.Replace("<p>", "");
            paragrafo = paragrafo.Replace("</p>", "");
            paragrafo = paragrafo.Replace("<h2>", "");
            paragrafo = paragrafo.Replace("</h2>", "");
            paragrafo = paragrafo.Replace("<h3>", "");
            paragrafo = paragrafo.Replace("</h3>", "");
            paragrafo = paragrafo.Replace("<strong>", "");
            paragrafo = paragrafo.Replace("</strong>", "");
            paragrafo = paragrafo.Replace("&#8211;", "–");
            paragrafo = paragrafo.Replace("&#8217;", "'");
            paragrafo = paragrafo.Replace("&#8220;", "\"");
            paragrafo = paragrafo.Replace("&#8221;", "\"");
            paragrafo = paragrafo.Replace("&#8230;", "…");
            paragrafo = paragrafo.Replace("&#8216;", "'");
            paragrafo = paragrafo.Replace("<>", "");
            paragrafo = paragrafo.Replace("[]", "");

            // Remove all 'href' content (entirely)
            int ixHr = paragrafo.IndexOf("</a>");
            int ixFinHr = -1;
            if (ixHr > -1)
            {
                ixHr += 4;
                ixFinHr = paragrafo.IndexOf("</p>", ixHr);
                if (ixFinHr > -1)
                {
                    paragrafo = paragrafo.Substring(ixHr, ixFinHr - ixHr);
                }
            }

            // Cuts everything from the first "<a rel" to the end, so "Story <a rel='x'>more</a>"
            // becomes "Story ".
            ixFinHr = paragrafo.IndexOf("<a rel");
            if (ixFinHr > -1)
            {
                paragrafo = paragrafo.Substring(0, ixFinHr);
            }

            // Removes every remaining numeric entity. Each "&#...;" found is deleted everywhere it
            // occurs, and the search resumes at the same index, so "A&#39;B&#39;C" becomes "ABC".
            // A "&#" with no later ";" ends the loop and stays in the text.
            bool fin = false;
            ixHr = 0;
            do
            {
                //cerca caratteri speciali
                ixHr = paragrafo.IndexOf("&#", ixHr);
                if (ixHr > -1)
                {
                    ixFinHr = paragrafo.IndexOf(";", ixHr);
                    if (ixFinHr > -1)
                    {
                        string app = paragrafo.Substring(ixHr, ixFinHr - ixHr +1);
                        paragrafo = paragrafo.Replace(app,"");
                    }
                    else
                    {
                        fin = true;
                    }
                }
                else
                {
                    fin = true;
                }
            } while (!fin);

            return paragrafo;
        }

        /// <summary>
        /// Overload for items with no image element; it goes straight to the text scan.
        /// </summary>
        private string CercaImmagini(string blog)
        {

            return CercaImmagini(null , blog);
        }

        /// <summary>
        /// A missing url attribute throws inside the try and leaves img empty, which sends the
        /// search on to the raw item text.
        /// </summary>
        private string CercaImmagini(XElement xElem , string blog)
        {
            if(xElem != null)
            {
                string img = "";
                try
                {
                    img = xElem.Attribute("url").Value;
                }
                catch
                { }
                if (img != null && img != "")
                {
                    return img;
                }
            }

            string img1 = "";
            // The lowercase copy makes the tag search case-insensitive, while the URL is cut from
            // the original text so it keeps its case.
            string blog1 = blog.ToLower();
            // Markers are tried in a fixed order, and the first one found sets where the scan
            // starts.
            int pos = blog1.IndexOf("<img");
            if (pos == -1)
            {
                pos = blog1.IndexOf("<enclosure");
            }
            if (pos == -1)
            {
                pos = blog1.IndexOf("<media:thumbnail url=\"");
            }
            if (pos == -1)
            {
                pos = blog1.IndexOf("<media:content url=\"");
            }
            if (pos == -1)
            {
                pos = blog1.IndexOf("<thumbimage url=\"");
            }

            try
            {
                if (pos > -1)
                {
                    do
                    {
                        int posStart = blog1.IndexOf("https:", pos);
                        int posStartHttp = blog1.IndexOf("http:", pos);
                        // Takes whichever of "https:" and "http:" appears first after the tag.
                        if (posStart == -1 || (posStartHttp > -1 && posStartHttp < posStart))
                        {
                            posStart = posStartHttp;
                        }
                        int posFin = blog1.IndexOf(">", pos);
                        // When the text has no ">" after the tag, a quote followed by a space is
                        // used as the tag's end.
                        if (posFin == -1)
                        {
                            posFin = blog1.IndexOf("\" ", pos);
                        }
                        int posFinImg = blog1.IndexOf(".jpg", pos);
                        if (posStart > -1 && posFinImg > -1 && img1 == "")
                        {
                            img1 = blog.Substring(posStart, posFinImg - posStart +4);
                        }
                        if (pos > -1 && posFin > -1)
                        {
                            blog1 = blog1.Substring(0, pos) + blog1.Substring(posFin + 1);
                        }

                        //cerco quella successiva senza uscire dal ciclo
                        pos = blog1.IndexOf("<img");
                        if (pos == -1)
                        {
                            pos = blog1.IndexOf("<enclosure");
                        }

                    } while (pos > -1);
                    // Returns an empty string when tags were found but none held a scheme followed
                    // by ".jpg". Null is returned only when no marker matched at all. The caller
                    // treats both as no image.
                    return img1;
                }
            }
            catch
            {
            }

            return null;

        }

        #region AggiornaDati
        public AsyncCommand AggiornaDatiCommand { get; private set; }
        private bool CanAggiornaDatiCommand()
        {
            return !BusyRunning;
        }
        /// <summary>
        /// Reloads the list and then scrolls back to the newest item. View must be assigned first.
        /// </summary>
        private async Task AggiornaDati()
        {
            await this.VisualizzaNotizie();
            if (_notizieList != null && _notizieList.Count() > 0)
            {
                View.ScrollToItem(_notizieList.ElementAt(0));
            }
        }
        #endregion
       
        #region Filtro

        #region ApriDettaglioNotiziaCommand
        public AsyncCommand<string> ApriDettaglioNotiziaCommand { get; private set; }
        /// <summary>
        /// Always true, so opening a detail page is never disabled.
        /// </summary>
        private bool CanApriDettaglioNotizia(string link)
        {
            return true;
        }
        /// <summary>
        /// The link is moved to https before binding. A new page is pushed for every call, bound to
        /// this instance, so it reads DettaglioNotiziaLink.
        /// </summary>
        private async Task ApriDettaglioNotizia(string link)
        {
            DettaglioNotiziaLink = ReplaceHttp(link);
            _dettaglioNotiziaPage = new DettaglioNotiziaPage();
            _dettaglioNotiziaPage.BindingContext = this;
            await View.Navigation.PushAsync(_dettaglioNotiziaPage);
        }
        #endregion
        #endregion
        public string DettaglioNotiziaLink
        {
            get { return _dettaglioNotiziaLink; }
            set
            {
                _dettaglioNotiziaLink = value;
                NotifyPropertyChanged(nameof(DettaglioNotiziaLink));
            }
        }

        private string ReplaceHttp(string url)
        {
            if (url.ToLower().StartsWith("http://"))
            {
                return url.Replace("http://", "https://");
            }
            return url;
        }
    }
}
