/*
 * Fetches market data over HTTP and turns it into the program's entities: current stock quotes
 * scraped from quote pages, historical prices with dividend and split rows, news RSS items,
 * currency rates and daily candles from a forex pricing API, symbol search results, an intraday
 * spread value and lists of best and worst movers. Quote fetches read each page in chunks and stop
 * once RecuperaDatiDaJson can cut a configured JSON block out of the text read so far;
 * jTokenToStockValues then maps its raw fields. The concurrent quote path shares resultStockQuote,
 * symbolListDaRileggere and the fineStockQuote flag across background tasks, and
 * AttendiFineStockQuote polls that flag. Several entry points stamp a new jobId; GetInfoStock and
 * GetStockQuote also publish it as Global.RunningJobId for foreground instances, and the
 * concurrent quote loops stop when the two differ.
 */
using vStock.Common.Entities;
using System;
using System.Linq;
using System.Collections.Generic;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Globalization;

namespace vStock.Common.Services
{
    /// <summary>
    /// Servizi per chiamate in rete
    /// </summary>
    public class BaseStockServices : IStockService
    {
        #region Private Properties
        /// <summary>
        /// When true, the checks against Global.RunningJobId are skipped and no job id is
        /// published, so a background run is neither stopped by a foreground request nor stops one.
        /// </summary>
        private bool isBackgroundJob = false;
        /// <summary>
        /// Serializes the Add calls on resultStockQuote and symbolListDaRileggere, which come from
        /// several quote tasks running at once.
        /// </summary>
        private readonly object stockLock = new object();

        /// <summary>
        /// Regenerated at the start of several public methods; only the concurrent quote loops
        /// compare it with Global.RunningJobId, and they end early when another foreground request
        /// has published a different id.
        /// </summary>
        private string jobId = "";  // Id del Job per gestire le interruzioni di download
        /// <summary>
        /// Shared instance state rather than a per-call value: GetStorico, GetUrlForHistorialQuote
        /// and GetNotizieTitolo overwrite it with the symbol they are handling.
        /// </summary>
        private string symbol = "";
        private string tipoRichiesta;

        IList<StockEnt> stockList;
        /// <summary>
        /// Fifteen seconds from every constructor; the forex methods apply it to their HttpClient,
        /// while the quote, news and search requests set their own timeouts.
        /// </summary>
        TimeSpan timeout;

        NetworkCredential credential;

        // colelzione di dati finale quote
        IList<StockValues> resultStockQuote = new List<StockValues>();

        string alphaVantageKey = "YOUR_ALPHAVANTAGE_API_KEY";

        /// <summary>
        /// ListStockByDescrTask picks one of these three at random for the X-API-KEY header of each
        /// search request, spreading requests over them.
        /// </summary>
        string yahooApiKey1 = "YOUR_YFAPI_KEY_1";
        string yahooApiKey2 = "YOUR_YFAPI_KEY_2";
        string yahooApiKey3 = "YOUR_YFAPI_KEY_3";

        /// <summary>
        /// Sum of response lengths for quotes that parsed in the concurrent path; reset at the
        /// start of GetStockQuoteMulti.
        /// </summary>
        int totLenght = 0;
        /// <summary>
        /// Completion flag polled by AttendiFineStockQuote. It is set when successes plus failures
        /// reach numStockQuote, when the symbol list is empty, or when a cancellation check finds
        /// the job replaced, and it is cleared at the start of each round.
        /// </summary>
        bool fineStockQuote = false;
        /// <summary>
        /// Target count for the round's completion test, taken from the length of the list passed
        /// to GetStockQuoteMulti; e.g. with 3 symbols a round ends once resultStockQuote and
        /// symbolListDaRileggere together hold 3 entries.
        /// </summary>
        int numStockQuote = 0;

        /// <summary>
        /// Symbols whose fetch produced no quote; GetStockQuoteMulti gives them one more attempt
        /// after the first round.
        /// </summary>
        IList<string> symbolListDaRileggere;

        /// <summary>
        /// Rounding applied by GetRawDataDecimal to every parsed quote figure; e.g. a raw 12.345678
        /// becomes 12.3457.
        /// </summary>
        int numDecimaliTitolo = 4;
        /// <summary>
        /// Rounding for exchange rates. GetCambiAttuali rounds the bid before any inversion, so
        /// inverted values are not rounded again, while GetStoricoCambio inverts first and then
        /// rounds.
        /// </summary>
        int numDecimaliCambio = 4;

        /// <summary>
        /// Outcome of the last request_CallBack: true when EndGetResponse threw a WebException,
        /// whose message goes to _httpError; otherwise the response body is stored in res.
        /// </summary>
        bool _swHttpError;
        string _httpError = "";
        string res = "";
        string value = "";
        decimal valueDec;

        #region EventoDownloadProgress

        /// <summary>
        /// Single handler slot behind StockProgressEvent, called by EventoStockProgress.
        /// </summary>
        StockProgressDelegate stockProgressEvent;

        /// <summary>
        /// metodo per gestire l'evento stock progress richiamando il delegate
        /// </summary>
        public event StockProgressDelegate StockProgressEvent
        {
            // Adding replaces any handler already attached instead of combining them, so only the
            // most recent subscriber is notified.
            add { stockProgressEvent = value; }
            // Removing clears the slot whichever handler is passed.
            remove { stockProgressEvent = null; }
        }
        #endregion

        #endregion


        #region "-- Storico Quote  --"

        // per calcolare la data Unix Date
        DateTime dtStart = new DateTime(2012, 5, 22);
        /// <summary>
        /// Second-based bounds for the history request, computed by GetStorico and
        /// GetUrlForHistorialQuote as whole days times 86400 added to Global.YahooDataStartInt.
        /// </summary>
        int dtNowInt;
        DateTime dtNow = DateTime.Now;
        DateTime dataFrom;
        int dataFromInt;

        #region parametri per la richiesta di storico al fornitore dati

        /// <summary>
        /// Minimum and maximum close found by the last GetStockHistoricalQuote call, widened there
        /// by 5 percent and read back through GetPrezzoStoricoMinimo and GetPrezzoStoricoMassimo.
        /// </summary>
        decimal _prezzoStoricoMinimo = decimal.MinValue;
        decimal _prezzoStoricoMassimo = decimal.MaxValue;
        #endregion

        /// <summary>
        /// costruttore di default
        /// </summary>
        public BaseStockServices()
        {
            // All constructors set the same 15-second timeout; they differ only in whether
            // tipoRichiesta and isBackgroundJob are supplied.
            timeout = new TimeSpan(0, 0, 15);
            this.isBackgroundJob = false;
        }

        public BaseStockServices(string tipoRichiesta)
        {
            this.tipoRichiesta = tipoRichiesta;
            timeout = new TimeSpan(0, 0, 15);
            this.isBackgroundJob = false;
        }

        /// <summary>
        /// Lets the caller mark the instance as a background job so its quote loops ignore
        /// Global.RunningJobId and never publish their own id.
        /// </summary>
        public BaseStockServices(string tipoRichiesta, bool isBackgroundJob)
        {
            this.tipoRichiesta = tipoRichiesta;
            timeout = new TimeSpan(0, 0, 15);
            this.isBackgroundJob = isBackgroundJob;
        }

        /// <summary>
        /// legge il valore di un titolo usando le API
        /// </summary>
        /// <param name="stock"></param>
        /// <returns></returns>
        public async Task<String> GetInfoStock(StockEnt stock)
        {
            // For a foreground instance the new id is published, so a concurrent quote run on
            // another instance stops at its next check because its own jobId no longer matches.
            jobId = Guid.NewGuid().ToString();
            if (!isBackgroundJob)
                Global.RunningJobId = jobId;

            String webResponseAllString = "";
            string stock_string = stock.Codice;
            // The request address passes through Global.MapUrl, as the other request addresses in
            // this class do, before the HttpClient uses it.
            String webRequestString = Global.MapUrl("http://finance.yahoo.com/d/quotes.csv?s=" + stock_string + "&f=sp2l1ghpojkvad1w4rf6");

            HttpClient http = new HttpClient();
            http.Timeout = new TimeSpan(0, 0, 15);
            
            try
            {
                // Any failure, a timeout included, is swallowed and returned as an empty string,
                // so callers cannot tell a failed request from an empty body.
                webResponseAllString = await http.GetStringAsync(webRequestString);

            }
            catch (Exception)
            {
                webResponseAllString = "";
            }

            return webResponseAllString;
        }



        /// <summary>
        /// Restituisce le quote dello stock sulla base dell'codice
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public async Task<IList<StockValues>> GetStockQuote(string symbol)
        {
            // Wraps the single symbol in a list so it goes through the same job-id publishing and
            // multi or single dispatch as a list request.
            IList<string> symbolList = new List<string>();
            symbolList.Add(symbol);

            return await GetStockQuote(symbolList);
        }

        public async Task<IList<StockValues>> GetStockQuote(IList<string> symbolList)
        {
            // Publishing the id here stops concurrent quote runs of other foreground instances at
            // their next check, since each compares its own jobId with Global.RunningJobId.
            jobId = Guid.NewGuid().ToString();
            if (!isBackgroundJob)
                Global.RunningJobId = jobId;

            // The setting chooses concurrent per-symbol tasks with a retry round (Multi) or one
            // sequential loop (Single); both read the same quote page for each symbol.
            if (Global.GlobalSettings.YahooHtmlPriceData.MultiHttpRequest)
                return await GetStockQuoteMulti(symbolList);
            else
                return await GetStockQuoteSingle(symbolList);
        }

        /// <summary>
        /// recupero le quote dello stock sulla base dell'codice
        /// </summary>
        /// <param name="symbolList">Simboli da cercare</param>
        /// <returns></returns>
        private async Task<IList<StockValues>> GetStockQuoteMulti(IList<string> symbolList)
        {
            // All round state is reset before any task starts, because the tasks read
            // numStockQuote and add to the two shared lists for their completion test.
            fineStockQuote = false;

            resultStockQuote = new List<StockValues>();
            symbolListDaRileggere = new List<string>();

            DateTime startTime = DateTime.Now;

            totLenght = 0;

            numStockQuote = symbolList.Count;

            #region Loop sulla symbolList

            int symbolIndex = 0;
            // An empty list sets the flag at once; no task would ever run the completion test, so
            // AttendiFineStockQuote would otherwise keep polling.
            if (symbolList.Count > 0)
            {

                foreach (string symbol in symbolList)
                {
                    // A replaced job marks the round finished and skips the remaining symbols
                    // without starting their tasks.
                    if (!isBackgroundJob && jobId != Global.RunningJobId)
                    {
                        fineStockQuote = true;
                        continue;
                    }

                    // The Task wraps an async lambda, so the Task object completes at the lambda's
                    // first await; the loop only starts these tasks and learns of completion
                    // through fineStockQuote. The ++symbolIndex inside the lambda makes whichever
                    // task runs first the one that raises progress events.
                    Task quoteTask = new Task(async () =>
                        {
                            await this.GetStockQuoteMulti_run(symbol, ((++symbolIndex) == 1));
                        });
                    // Starts are staggered by 50 ms, so e.g. 20 symbols take about one second just
                    // to launch.
                    await Task.Delay(50);
                    quoteTask.Start();
                }
            }
            else
            {
                fineStockQuote = true;
            }

            // Waits until the completion test in the last finishing task sets fineStockQuote.
            await AttendiFineStockQuote();

            #endregion


            #region Rileggo i titoli in cui è andata male al primo giro

            // Second round: symbols that gave no quote on the first pass are fetched once more,
            // one start every 50 ms, using the same completion flag.
            if (symbolListDaRileggere.Count > 0)
            {
                await Task.Delay(100);
                fineStockQuote = false;
                // The reruns count their failures on a new list, so the first round's list is
                // walked unchanged. Failures on this round are not retried again.
                IList<string> symbolListPrimoGiro = symbolListDaRileggere;
                symbolListDaRileggere = new List<string>();
                foreach (string symbol in symbolListPrimoGiro)
                {
                    if (!isBackgroundJob && jobId != Global.RunningJobId)
                    {
                        fineStockQuote = true;
                        continue;
                    }

                    await Task.Delay(50);
                    // The returned task is not awaited; completion is again signalled through
                    // fineStockQuote, and firstSymbol is false so this round raises no progress
                    // events.
                    GetStockQuoteMulti_run(symbol, false);
                }

                await AttendiFineStockQuote();

            }

            #endregion


            // A final report of 100 out of 100 tells the listener the run has ended, whatever the
            // earlier partial totals were.
            EventoStockProgress(100, 100, "");

            DateTime endTime = DateTime.Now;
            TimeSpan duration = startTime.Subtract(endTime);

            // Quotes appear in the order tasks finished, not the order of symbolList; symbols that
            // failed on both rounds are simply absent.
            return resultStockQuote;
        }


        /// <summary>
        /// Fetches one quote page, reads it in chunks until the price block can be parsed from the
        /// text so far or the stream ends, then adds the symbol to either the result list or the
        /// reread list and runs the round's completion test.
        /// </summary>
        public async Task<StockValues> GetStockQuoteMulti_run(string symbol, bool firstSymbol)
        {
            StockValues newStockValues = new StockValues();

            HttpClient http = new HttpClient();
            http.Timeout = new TimeSpan(0, 0, 10);

            // Chunk size from the settings; each pass allocates a new buffer of this size.
            int maxLenght = Global.GlobalSettings.YahooHtmlPriceData.ReadStep;
            // With readType "content", GetAsync buffers the whole body before the stream below is
            // read in chunks.
            string readType = "content";

            // Offset into the buffer for ReadAsync; it stays 0, so each chunk fills its buffer
            // from the start and decoding from position 0 matches it.
            int index = 0;

            DateTime startTime = DateTime.Now;
            StockValues stock = null;
            string webRequestString = Global.MapUrl("https://it.finance.yahoo.com/quote/" + symbol);
            string webResponseString = "";
            string webResponseAllString = "";

            int httpContentLenght = 0;
            int numeroByteLetti = 0;
            int progressLength = 0;

            HttpResponseMessage response = null;

            JObject jPrice = null;

            bool eof = false;


            try
            {
                if (readType == "headers")
                    response = await http.GetAsync(webRequestString, HttpCompletionOption.ResponseHeadersRead);
                else
                    response = await http.GetAsync(webRequestString, HttpCompletionOption.ResponseContentRead);


            }
            catch (Exception)
            {
                // A network failure or timeout leaves response null, which sends the symbol to the
                // reread list below.
                response = null;
            }

            if (response != null)
            {
                // A missing Content-Length becomes 0, which makes the progress total below 0 as
                // well.
                httpContentLenght = (int)(response.Content.Headers.ContentLength ?? 0);

                webResponseAllString = "";
                int numGiri = 0;
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                {
                    
                    do
                    {
                        numGiri++;

                        // The job id is checked on every chunk. Returning null here bypasses both
                        // list updates, and the flag is forced true so the waiting caller returns.
                        if (!isBackgroundJob && jobId != Global.RunningJobId)
                        {
                            fineStockQuote = true;
                            return null;
                        }

                        Byte[] bytes = new Byte[maxLenght];
                        numeroByteLetti = await stream.ReadAsync(bytes, index, maxLenght);
                        progressLength += numeroByteLetti;
                        webResponseString = System.Text.Encoding.UTF8.GetString(bytes, 0, numeroByteLetti);
                        // The accumulated text is searched again in full after each chunk, so the
                        // block is found as soon as its closing marker has arrived.
                        webResponseAllString += webResponseString;

                        // Only the first task reports progress, and only once more than 15
                        // characters have arrived. Its total is a third of Content-Length; e.g.
                        // 300,000 bytes gives a total of 100,000, so the counter can exceed the
                        // total.
                        if (firstSymbol && webResponseAllString.Length > 15 )
                        {
                            EventoStockProgress(progressLength, httpContentLenght/3, "");
                        }

                        // Gives null until the configured start marker, end marker and check text
                        // are all present in the text read so far.
                        jPrice = RecuperaDatiDaJson(webResponseAllString, "price");



                        // Reading stops at the first parsed price block or when ReadAsync returns
                        // 0 at the end of the stream.
                        if (jPrice != null || numeroByteLetti == 0)
                        {
                            eof = true;
                        }

                    }
                    while (!eof);

                }

                // A mapping exception becomes a null stock, so the symbol goes to the reread list
                // instead of ending the task.
                if (jPrice != null)
                {
                    try
                    {
                        stock = jTokenToStockValues(symbol, jPrice, null, null, null, null);
                    }
                    catch (Exception)
                    {
                        stock = null;
                    }
                }


                if (stock != null)
                    totLenght += webResponseAllString.Length;

            }


            // A null stock, whether from a failed request, a block never found or a mapping error,
            // queues the symbol for the reread round.
            if (stock == null)
            {
                lock (stockLock)
                {
                    symbolListDaRileggere.Add(symbol);
                }
            }
            else
            {
                // Quote tasks run concurrently, so adds to the shared lists are serialized on
                // stockLock. The completion check below is not inside the lock.
                lock (stockLock)
                {
                    resultStockQuote.Add(stock);
                }
            }

            // Completion is counted as successes plus failures reaching the number requested. On
            // the reread round, resultStockQuote already holds the first-round successes and the
            // reread list only this round's failures.
            if (resultStockQuote.Count() + symbolListDaRileggere.Count() >= numStockQuote)
                fineStockQuote = true;


            // GetStockQuoteMulti ignores this return value and collects results through the shared
            // list instead.
            return stock;
        }

        /// <summary>
        /// Waits at least 200 ms even when the flag is already set, because the delay runs before
        /// the first check.
        /// </summary>
        public async Task AttendiFineStockQuote()
        {
            do
            {
                await Task.Delay(200);
            } while (!fineStockQuote);
        }

        /// <summary>
        /// Builds the event arguments and calls the registered handler on the thread that calls
        /// this method; with no handler attached it does nothing.
        /// </summary>
        public void EventoStockProgress(int progr, int total, string symbolName)
        {
            if (stockProgressEvent != null)
            {
                StockProgressEventArgs progressEventArgs = new StockProgressEventArgs();
                progressEventArgs.Counter = progr;
                progressEventArgs.NumeroTotale = total;
                progressEventArgs.symbolName = symbolName;
                stockProgressEvent(this, progressEventArgs);
            }
        }



        /// <summary>
        /// recupero le quote dello stock sulla base dell'codice
        /// </summary>
        /// <param name="symbolList">Simboli da cercare</param>
        /// <returns></returns>
        public async Task<IList<StockValues>> GetStockQuoteSingle(IList<string> symbolList)
        {
            // Sequential variant: one HttpClient serves all symbols, and each page is read in
            // chunks until the price block parses. It sets a new jobId but never compares it, so
            // it runs to the end, and it raises no progress events.
            jobId = Guid.NewGuid().ToString();

            IList<StockValues> result = new List<StockValues>();

            HttpClient http = new HttpClient();
            http.Timeout = new TimeSpan(0, 0, 10);


            int maxLenght = Global.GlobalSettings.YahooHtmlPriceData.ReadStep;
            string readType = "content";

            int totLength = 0;

            int index = 0;
            int symbolIndex = 0;

            DateTime startTime = DateTime.Now;
            foreach (string symbol in symbolList)
            {
                symbolIndex++;

                string webRequestString = Global.MapUrl("https://it.finance.yahoo.com/quote/" + symbol);
                string webResponseString = "";
                string webResponseAllString = "";

                int numeroByteLetti = 0;

                HttpResponseMessage response = null;

                JObject jPrice = null;

                bool eof = false;

                try
                {
                    if (readType == "headers")
                        response = await http.GetAsync(webRequestString, HttpCompletionOption.ResponseHeadersRead);
                    else
                        response = await http.GetAsync(webRequestString, HttpCompletionOption.ResponseContentRead);


                }
                catch (Exception)
                {
                    response = null;
                }

                // A failed request adds nothing for that symbol, so the result can be shorter than
                // symbolList with no record of which symbols were dropped.
                if (response != null)
                {
                    webResponseAllString = "";
                    int numGiri = 0;
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {     
                        do
                        {
                            numGiri++;
                            Byte[] bytes = new Byte[maxLenght];
                            numeroByteLetti = await stream.ReadAsync(bytes, index, maxLenght);
                            webResponseString = System.Text.Encoding.UTF8.GetString(bytes, 0, numeroByteLetti);
                            webResponseAllString += webResponseString;

                            jPrice = RecuperaDatiDaJson(webResponseAllString, "price");

                            if (jPrice != null || numeroByteLetti == 0)
                            {
                                eof = true;
                            }

                        }
                        while (!eof);

                    }

                    totLength += webResponseAllString.Length;

                    try
                    {
                        // jPrice is null when the stream ended before the block appeared; the
                        // mapper then returns a StockValues with only Symbol and TipoGainLoss set,
                        // and it is still added to the result.
                        StockValues stock = jTokenToStockValues(symbol, jPrice, null, null, null, null);
                        result.Add(stock);
                    }
                    catch (Exception)
                    {

                    }
                }

            }

            DateTime endTime = DateTime.Now;
            TimeSpan duration = startTime.Subtract(endTime);

            return result;
        }



        /// <summary>
        /// recupero le quote dello stock sulla base dell'codice
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public async Task<IList<StockValues>> GetStockQuoteComplete(string symbol, bool indice)
        {
            return await GetStockQuoteComplete(new List<string>() { symbol }, indice);
        }

        /// <summary>
        /// Fuller quote: besides price, the summary, statistics, financial and calendar blocks are
        /// cut from the same page. Each symbol gets its own HttpClient with a 10-second timeout. A
        /// failed request adds nothing, while an exception from the mapper leaves this method.
        /// </summary>
        public async Task<IList<StockValues>> GetStockQuoteComplete(IList<string> symbols, bool indici)
        {


            jobId = Guid.NewGuid().ToString();


            IList<StockValues> result = new List<StockValues>();
            



            HttpClient http = new HttpClient();




            int totLength = 0;
            string readType = "content";


            JObject jPrice = null;
            JObject jStatistics = null;
            JObject jSummary = null;
            JObject jFinancial = null;
            JObject jCalendar = null;


            var yahooHtmlData = new YahooHtmlData();

            foreach (string symbol in symbols)
            {
                // Clearing the five blocks here prevents a block parsed for the previous symbol
                // from being used when this page lacks it.
                jPrice = jStatistics = jSummary = jFinancial = jCalendar = null;
                http = new HttpClient();
                http.Timeout = new TimeSpan(0, 0, 10);

                #region new code

                    string webRequestString = Global.MapUrl("https://it.finance.yahoo.com/quote/" + symbol);
                string webResponseString = "";
                string webResponseAllString = "";

                int maxLenght = Global.GlobalSettings.YahooHtmlPriceData.ReadStep;

                int numeroByteLetti = 0;

                HttpResponseMessage response = null;

                bool eof = false;

                try
                {

                    if (readType == "headers")
                        response = await http.GetAsync(webRequestString, HttpCompletionOption.ResponseHeadersRead);
                    else
                        response = await http.GetAsync(webRequestString, HttpCompletionOption.ResponseContentRead);


                }
                catch (Exception)
                {
                    response = null;
                }

                if (response != null)
                {
                    webResponseAllString = "";
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                        do
                        {
                            Byte[] bytes = new Byte[maxLenght];
                            numeroByteLetti = await stream.ReadAsync(bytes, 0, maxLenght);
                            webResponseString = System.Text.Encoding.UTF8.GetString(bytes, 0, numeroByteLetti);
                            webResponseAllString += webResponseString;

                            // Searches start only once at least ReadStep characters have arrived,
                            // and each block is searched only until found. A page shorter than
                            // ReadStep characters is therefore never searched, and its stock comes
                            // back with only the symbol set.
                            if (webResponseAllString.Length >= maxLenght)
                            {
                                if (jPrice == null)
                                    jPrice = RecuperaDatiDaJson(webResponseAllString, "price");

                                if (jSummary == null)
                                    jSummary = RecuperaDatiDaJson(webResponseAllString, "summary");

                                if (jStatistics == null)
                                    jStatistics = RecuperaDatiDaJson(webResponseAllString, "statistics");

                                if (jFinancial == null)
                                    jFinancial = RecuperaDatiDaJson(webResponseAllString, "financial");

                                if (jCalendar == null)
                                    jCalendar = RecuperaDatiDaJson(webResponseAllString, "calendar");

                            }

                            

                            // End of stream always ends the read. With indici true, price and
                            // summary are enough; otherwise all five blocks must be found, so a
                            // stock page missing any one of them is read to the end.
                            if (numeroByteLetti == 0)
                            {
                                // eof del file
                                eof = true;
                            }
                            else if (indici)
                            {
                                // le statistiche ci sono solo per il titolo non per l'indice
                                if (jPrice != null && jSummary != null)
                                    eof = true;
                            }
                            else if (jPrice != null && jSummary != null && jStatistics != null && jFinancial != null && jCalendar != null)
                            {
                                eof = true;
                            }

                        }
                        while (!eof);

                    }

                    totLength += webResponseAllString.Length;

                    // Blocks that were not found are passed as null, and the mapper leaves their
                    // fields null.
                    StockValues stock = jTokenToStockValues(symbol, jPrice, jSummary, jStatistics, jFinancial, jCalendar);

                    result.Add(stock);
                }
                #endregion 
            }

            return result;
        }





        /// <summary>
        /// Requests the history page for the window ending at dataA and reaching numeroGiorni days
        /// back, then maps the historical block found in it; any failure gives an empty list.
        /// </summary>
        public async Task<IList<StockHistoricalValues>> GetStorico(string symbol, DateTime dataA, int numeroGiorni)
        {
            jobId = Guid.NewGuid().ToString();

            DateTime dataFrom = dataA.AddDays(-numeroGiorni);
            // The end bound counts whole days between Global.YahooDataStart and dataA, times
            // 86400, plus Global.YahooDataStartInt; e.g. 10 days after the start gives
            // YahooDataStartInt + 864,000, and the time of day is dropped.
            dtNowInt = dataA.Subtract(Global.YahooDataStart).Days * 86400 + Global.YahooDataStartInt;
            this.symbol = symbol;

            // The start bound is the end bound minus numeroGiorni days in seconds; e.g. 30 days
            // subtracts 2,592,000.
            dataFromInt = dtNowInt - dataA.Subtract(dataFrom).Days * 86400;
            string webRequestString = Global.MapUrl(@"https://finance.yahoo.com/quote/" + symbol + "/history?period1=" + dataFromInt.ToString() + "&period2=" + dtNowInt.ToString() + "&interval=1d&filter=history&frequency=1d");

            IList<StockHistoricalValues> result = new List<StockHistoricalValues>();



            HttpClient http = new HttpClient();





            int totLength = 0;

            JToken jPrice = null;




            #region new Code
            http = new HttpClient();
            http.Timeout = new TimeSpan(0, 0, 10);

            string webResponseString = "";
            string webResponseAllString = "";


            int maxLenght = Global.GlobalSettings.YahooHtmlPriceData.ReadStep;

            webRequestString = webRequestString.Replace("<stock>", symbol);

            int numeroByteLetti = 0;

            HttpResponseMessage response = null;
            

            bool eof = false;

            try
            {
                response = await http.GetAsync(webRequestString, HttpCompletionOption.ResponseContentRead);
            }
            catch (Exception)
            {
                response = null;
            }

            if (response != null)
            {
                maxLenght = Global.GlobalSettings.YahooHtmlPriceData.ReadStep;

                webResponseAllString = "";
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                {
                    do
                    {
                        Byte[] bytes = new Byte[maxLenght];
                        numeroByteLetti = await stream.ReadAsync(bytes, 0, maxLenght);
                        webResponseString = System.Text.Encoding.UTF8.GetString(bytes, 0, numeroByteLetti);
                        webResponseAllString += webResponseString;

                        // As in the complete quote read, the search waits for ReadStep characters
                        // and is then repeated on each later chunk until
                        // RecuperaHistoricalPriceJson returns a token.
                        if (webResponseAllString.Length >= maxLenght)
                        {
                            jPrice = RecuperaHistoricalPriceJson(webResponseAllString);
                            
                        }
                        


                        if (jPrice != null || numeroByteLetti == 0)
                        {
                            eof = true;
                        }

                    }
                    while (!eof);

                }
            }

            totLength += webResponseAllString.Length;

            // A missing block, a failed request or an empty page all give an empty list rather
            // than null.
            if (jPrice != null)
            {
                return jTokenToHistoricalStockValues(symbol, jPrice);
            }
            else
            {
                return new List<StockHistoricalValues>(); ;
            }
            #endregion
        }

        /// <summary>
        /// Recupera il Json dall'url del fornitore dati sulla base del tipo richiesto
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private JToken RecuperaHistoricalPriceJson(string json)
        {
            // Cuts the history JSON out of the page text using the markers of the historical
            // settings entry: the search starts at Pre when it is found, the block begins right
            // after Start and ends two characters past the first End at or after Start, and it is
            // parsed only when it contains Check.
            YahooHtmlData yahooHtmlData = Global.GlobalSettings.YahooHtmlHistoricalPriceData;

            string pre = yahooHtmlData.Pre;
            string start = yahooHtmlData.Start;
            string end = yahooHtmlData.End;
            string checkText = yahooHtmlData.Check;
            // Lower-casing is applied to the text that will be parsed, so keys and string values
            // in the returned token are lower case too.
            if (!yahooHtmlData.CaseSensitive)
                json = json.ToLower();

            int preStart = -1;
            int tagStart = -1;
            int tagEnd = -1;
            int startPos = -1;
            int endPos = -1;

            string jsonData = "";

            // cerco il valore "pre", se dovesse restare -1 resta -1
            if (pre != "")
                preStart = json.IndexOf(pre);

            // se non ho trovato pre non lo considero nella ricerca
            if (preStart == -1)
                preStart = 0;

            // posizione iniziale del Tag
            tagStart = json.IndexOf(start, preStart);

            if (tagStart > -1)
            {
                startPos = tagStart + start.Length;

                tagEnd = json.IndexOf(end, tagStart);
                // The slice keeps two characters of the End marker; e.g. a three-character Start
                // found at 90 gives startPos 93, and End found at 500 gives endPos 502, a slice of
                // 409 characters.
                endPos = tagEnd + 2;

                // When End is missing, tagEnd is -1 and endPos 1, normally below startPos, so null
                // is returned instead of slicing.
                if (endPos < startPos)
                    return null;

                jsonData = json.Substring(startPos, endPos - startPos);

                if (jsonData.IndexOf(checkText) > -1)
                {
                    // JToken.Parse accepts an array as well as an object;
                    // jTokenToHistoricalStockValues iterates whatever comes back.
                    return JToken.Parse(jsonData);
                }
                else
                    return null;

            }

            return null;
        }

        /// <summary>
        /// Turns each element into one StockHistoricalValues: a dividend row keeps amount in
        /// Dividendo, a split row keeps numerator in Dividendo, and anything else is a price row.
        /// Dates stay as the integer seconds found in the data.
        /// </summary>
        private IList<StockHistoricalValues> jTokenToHistoricalStockValues(string symbol, JToken jHistorical)
        {
            IList<StockHistoricalValues> stockHistoricalValueList = new List<StockHistoricalValues>();

            StockHistoricalValues stockHistoricalValues;

            foreach (JToken token in jHistorical)
            {
                stockHistoricalValues = new StockHistoricalValues();

                // The type test uses ToUpper, so it also matches text lower-cased by the
                // extractor.
                if (token["type"] != null && token.Value<string>("type").ToUpper() == "DIVIDEND")
                {
                    stockHistoricalValues.Type = StockHistoricalEnum.Dividendo;


                    // An empty value maps to 0 instead of failing the decimal conversion.
                    stockHistoricalValues.Dividendo = token["amount"].ToString() != "" ? token.Value<decimal>("amount") : 0;
                    stockHistoricalValues.Data = token["date"].ToString() != "" ? token.Value<int>("date") : 0;
                }
                else if (token["type"] != null && token.Value<string>("type").ToUpper() == "SPLIT")
                {
                    stockHistoricalValues.Type = StockHistoricalEnum.Split;

                    stockHistoricalValues.Dividendo = token["numerator"].ToString() != "" ? token.Value<decimal>("numerator") : 0;
                    stockHistoricalValues.Data = token["date"].ToString() != "" ? token.Value<int>("date") : 0;
                }
                else
                {
                    stockHistoricalValues.Type = StockHistoricalEnum.Prezzo;
                    // A failing field leaves it and every later field at their defaults, but the
                    // row is still added; e.g. a missing close sets Open only, leaving High, Low,
                    // Volume, AdjustClose and Data unset.
                    try
                    {
                        stockHistoricalValues.Open = token["open"].ToString() != "" ? token.Value<decimal>("open") : 0;
                        stockHistoricalValues.Close = token["close"].ToString() != "" ? token.Value<decimal>("close") : 0;
                        stockHistoricalValues.High = token["high"].ToString() != "" ? token.Value<decimal>("high") : 0;
                        stockHistoricalValues.Low = token["low"].ToString() != "" ? token.Value<decimal>("low") : 0;
                        stockHistoricalValues.Volume = token["volume"].ToString() != "" ? token.Value<decimal>("volume") : 0;
                        stockHistoricalValues.AdjustClose = token["adjclose"].ToString() != "" ? token.Value<decimal>("adjclose") : 0;
                        stockHistoricalValues.Data = token["date"].ToString() != "" ? token.Value<int>("date") : 0;
                    }
                    catch
                    {

                    }
                }

                stockHistoricalValueList.Add(stockHistoricalValues);
            }

            return stockHistoricalValueList;
        }

        /// <summary>
        /// Ritora l'url in formato stringa per fare le richieste al fornitore dati storici
        /// </summary>
        /// <param name="stock"></param>
        /// <param name="datastorico"></param>
        /// <param name="numeroGiorni"></param>
        /// <returns></returns>
        public string GetUrlForHistorialQuote(StockEnt stock, DateTime datastorico, int numeroGiorni)
        {
            // Builds the same history address as GetStorico without sending a request, except that
            // the end bound counts days from the instance field dtStart instead of
            // Global.YahooDataStart.
            credential = new NetworkCredential("", "");
            symbol = stock.Codice;

            DateTime dataFrom = datastorico.AddDays(-numeroGiorni);


            string giornoDa = "&b=" + dataFrom.Day.ToString();
            string meseDa = "&a=" + (dataFrom.Date.Month - 1).ToString();
            string annoDa = "&c=" + dataFrom.Date.Year.ToString();
            string giornoA = "&e=" + (datastorico.Date.Day).ToString();
            string meseA = "&d=" + (datastorico.Date.Month - 1).ToString();
            string annoA = "&f=" + (datastorico.Date.Year).ToString();



            dtNow = DateTime.Now;

            // E.g. datastorico 100 days after dtStart gives Global.YahooDataStartInt + 8,640,000
            // for the end bound.
            dtNowInt = datastorico.Subtract(dtStart).Days * 86400 + Global.YahooDataStartInt;

            dataFromInt = dtNowInt - datastorico.Subtract(dataFrom).Days * 86400;
            string webRequestString = Global.MapUrl("https://finance.yahoo.com/quote/" + symbol.ToString() + "/history?period1=" + dataFromInt.ToString() + "&period2=" + dtNowInt.ToString() + "&interval=1d&filter=history&frequency=1d");

            return webRequestString;
        }


        /// <summary>
        /// Restiuisce le quotazioni storiche del titolo
        /// </summary>
        /// <param name="htmlPage"></param>
        /// <param name="cookiesHeader"></param>
        /// <param name="stock"></param>
        /// <param name="datastorico"></param>
        /// <returns></returns>
        public async Task<IList<PrezzoEnt>> GetStockHistoricalQuote(string htmlPage, string cookiesHeader, StockEnt stock, DateTime datastorico)
        {
            // Parses prices from a page the caller already downloaded; nothing in this method uses
            // the network. The bounds are reset so the first close found sets both of them.
            jobId = Guid.NewGuid().ToString();

            IList<PrezzoEnt> resultQuotazioniStorico = new List<PrezzoEnt>();
            _prezzoStoricoMinimo = decimal.MaxValue;
            _prezzoStoricoMassimo = decimal.MinValue;
            int ind = -1;
            int indMax = -1;

            htmlPage = htmlPage.ToLower();
            ind = htmlPage.IndexOf("historicalpricestore");

            if (ind == -1)
            {
                return resultQuotazioniStorico;
            }
            // The slice begins three characters before "prices", which is searched from 15
            // characters after the store marker, and ends three characters before "eventsdata"; a
            // closing brace is appended so the slice parses as an object whose prices key holds
            // the rows.
            ind = htmlPage.IndexOf("prices", ind + 15);

            if (ind == -1)
            {
                return resultQuotazioniStorico;
            }
            ind = ind - 3;

            indMax = htmlPage.IndexOf("eventsdata");

            if (indMax == -1)
            {
                return resultQuotazioniStorico;
            }
            indMax = indMax - 3;

            string jsonValue = htmlPage.Substring(ind, indMax - ind) + "}";
            // Every backslash is removed before parsing, so escaped quotes in the page text become
            // plain quotes.
            jsonValue = jsonValue.Replace("\\", "");

            JObject jObjectHistorical = JObject.Parse(jsonValue);

            JToken jsonDataResults = jObjectHistorical["prices"];

            foreach (JToken jtoken in jsonDataResults)
            {
                // Rows without a non-empty close are skipped and do not affect the minimum or
                // maximum.
                if (jtoken != null && jtoken["close"] != null && jtoken["close"].ToString() != null && jtoken["close"].ToString() != "")
                {
                    // Seconds since Global.YahooDataStartInt are divided by 86400 with integer
                    // division and added as days to dtStart; e.g. YahooDataStartInt + 172,800
                    // gives dtStart plus 2 days, and leftover seconds are dropped.
                    int ss = jtoken.Value<int>("date") - Global.YahooDataStartInt;
                    ss = ss / 86400;
                    DateTime nuovadata = dtStart.AddDays(ss);

                    PrezzoEnt prezzoAttuale = new PrezzoEnt();

                    prezzoAttuale.Data = nuovadata.Date;
                    prezzoAttuale.Codice = stock.Codice;
                    prezzoAttuale.Valore = jtoken.Value<decimal>("close");

                    resultQuotazioniStorico.Add(prezzoAttuale);

                    if (prezzoAttuale.Valore < _prezzoStoricoMinimo)
                        _prezzoStoricoMinimo = prezzoAttuale.Valore;

                    if (prezzoAttuale.Valore > _prezzoStoricoMassimo)
                        _prezzoStoricoMassimo = prezzoAttuale.Valore;
                }
            }

            // With no rows both bounds become 0; otherwise they are widened by 5 percent, e.g.
            // closes from 20 to 40 give bounds of 19 and 42.
            if (resultQuotazioniStorico.Count() == 0)
            {
                _prezzoStoricoMinimo = 0;
                _prezzoStoricoMassimo = 0;
            }
            else
            {
                _prezzoStoricoMinimo = _prezzoStoricoMinimo - (_prezzoStoricoMinimo * 5 / 100);
                _prezzoStoricoMassimo = _prezzoStoricoMassimo + (_prezzoStoricoMassimo * 5 / 100); ;
            }

            return resultQuotazioniStorico;
        }


        /// <summary>
        /// Returns the widened minimum from the latest GetStockHistoricalQuote call on this
        /// instance; before any call it is decimal.MinValue.
        /// </summary>
        public decimal GetPrezzoStoricoMinimo()
        {
            return _prezzoStoricoMinimo;
        }

        /// <summary>
        /// Returns the widened maximum from the latest call; before any call it is
        /// decimal.MaxValue.
        /// </summary>
        public decimal GetPrezzoStoricoMassimo()
        {
            return _prezzoStoricoMassimo;
        }

        #endregion

        #region "-- Notizie Titolo --"

        /// <summary>
        /// Cerca le notizie di uno specifico titolo in rete
        /// </summary>
        /// <param name="stock"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public async Task<IList<RssItem>> GetNotizieTitolo(StockEnt stock, string source)
        {
            // Chooses a headline RSS feed by source and culture region, downloads it and hands the
            // text to ElaboraRssMercato. A failure in either the download or the item mapping
            // leaves the empty list created below.
            jobId = Guid.NewGuid().ToString();

            symbol = stock.Codice;

            IList<RssItem> result = new List<RssItem>();

            // norlamlmente uso l'RSS Globale di yahoo, opzionalmente da impostazioni ne uso un altro filtrato per
            // specifico paese di riferimento (default è quello di Yahoo)
            string webRequestString = "";
            // Culture names shorter than 5 characters have no region part, so they fall back to
            // the global feed before Substring(3, 2) could throw.
            if (source == "2" || Global.CurrentCulture.Name.Length<5)
                webRequestString = "http://finance.yahoo.com/rss/headline?s=" + symbol;
            else
            {
                // Characters 3 and 4 of a culture name such as it-IT give the region code that
                // selects the feed host.
                switch (Global.CurrentCulture.Name.Substring(3, 2).ToLower())
                {
                    case "us": webRequestString = "http://finance.yahoo.com/rss/headline?s=" + symbol;
                        break;
                    case "gb": webRequestString = "http://uk.finance.yahoo.com/rss/headline?s=" + symbol;
                        break;
                    case "ch": webRequestString = "http://finance.ch.yahoo.com/rss/headline?s=" + symbol;
                        break;
                    case "jp": webRequestString = "http://finance.yahoo.co.jp/rss/headline?s=" + symbol;
                        break;
                    case "tw": webRequestString = "http://tw.stock.yahoo.com/rss/headline?s=" + symbol;
                        break;
                    case "it": 
                    case "fr": 
                    case "de": 
                    case "au": 
                    case "ca": 
                    case "hk": 
                    case "in": 
                    case "kr": 
                    case "mx": 
                    case "nz": 
                    case "sg": 
                    case "es": 
                        // For this group the subdomain is the culture's two-letter language code,
                        // not the region matched in the switch.
                        webRequestString = "http://" + Global.CurrentCulture.TwoLetterISOLanguageName + ".finance.yahoo.com/rss/headline?s=" + symbol;
                        break;
                    default: webRequestString = "http://finance.yahoo.com/rss/headline?s=" + symbol;
                        break;
                }
            }



            HttpClient http = new HttpClient();
            http.Timeout = new TimeSpan(0, 0, 15);
            
            string webResponseAllString = "";
            try
            {
                webResponseAllString = await http.GetStringAsync(Global.MapUrl(webRequestString));
                result = ElaboraRssMercato(webResponseAllString);
            }
            catch (Exception)
            {
                webResponseAllString = "";
            }

            return result;

        }

        /// <summary>
        /// Interpreta Xml di notizie
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private IList<RssItem> ElaboraRssMercato(string arg)
        {
            // Text where pubDate is missing or starts at position 0 is not parsed at all, and the
            // result stays empty.
            XDocument rss = null;
            IList<RssItem> result = new List<RssItem>();

            if (arg.IndexOf("pubDate") > 0)
            {
                // Each replacement wraps an unquoted value in single quotes, e.g. =1.0 becomes
                // ='1.0', and newlines right after a tag are removed, so XmlReader accepts the
                // feed text; DTDs are ignored and no resolver is set.
                arg = arg.Replace("=false", "='false'");
                arg = arg.Replace("=yes", "='yes'");
                arg = arg.Replace(">\n", ">");
                arg = arg.Replace("=utf-8", "='utf-8'");
                arg = arg.Replace("=UTF-8", "='UTF-8'");
                arg = arg.Replace("=1.0", "='1.0'");
                arg = arg.Replace("=2.0", "='2.0'");
                TextReader reader = new StringReader(arg);
                try
                {
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                    {
                        // A load failure is swallowed, leaving rss null and the result empty.
                        rss = XDocument.Load(xmlReader);
                    }
                }
                catch (Exception)
                {
                }

            }

            if (rss != null)
                result = (from item in rss.Descendants("item")
                          select new RssItem
                          {
                              // Each item needs title, description, pubDate and an absolute link;
                              // a missing element or a relative link throws during ToList, and
                              // GetNotizieTitolo's catch turns that into an empty list. Data keeps
                              // the raw pubDate text and Ora is left empty.
                              Title = item.Element("title").Value,
                              Description = item.Element("description").Value,
                              Data = item.Element("pubDate").Value,
                              Ora = "",
                              Url = new Uri(item.Element("link").Value, UriKind.Absolute)
                          }).ToList();

            return result;
        }

        /// <summary>
        /// Completion callback for an asynchronous WebRequest: it ends the request held in
        /// AsyncState, records success or the WebException message in the shared fields, and on
        /// success reads the whole body into res.
        /// </summary>
        private void request_CallBack(IAsyncResult result)
        {
            WebResponse reponse = null;
            WebRequest request = result.AsyncState as WebRequest;

            try
            {
                reponse = request.EndGetResponse(result);
                _swHttpError = false;
            }
            catch (WebException ex)
            {
                _httpError = ex.Message.ToString();
                _swHttpError = true;
            }

            if (!_swHttpError)
            {
                using (StreamReader responseReader = new StreamReader(reponse.GetResponseStream()))
                {
                    res = responseReader.ReadToEnd();
                }
            }
        }

        #endregion


        #region "-- Funzioni di interpretazione dei JSON di yahoo --"


        /// <summary>
        /// Parses a daily-series reply: it takes the second top-level value, then the value of that
        /// object's first property, and reads "4. close" from it. Any parse or lookup failure gives
        /// null.
        /// </summary>
        private decimal? jTokenToStockValues_AlphaVantage(string json)
        {
            JObject jsonStock = null;
            try
            {
                jsonStock = JObject.Parse(json);
            }
            catch (Exception)
            {

            }

            JToken dataTokens = null;
            decimal? result = null;
            if (jsonStock != null)
            {
                try
                {
                    dataTokens = jsonStock.Values().ElementAt(1);
                    result = dataTokens.First.First.Value<decimal>("4. close");

                }
                catch 
                {
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Copies fields from whichever blocks are non-null onto one StockValues; each figure comes
        /// from the key's "raw" member and stays null when absent. Percent changes are multiplied
        /// by 100, e.g. a raw 0.0125 becomes 1.25.
        /// </summary>
        private StockValues jTokenToStockValues(string symbol, JObject jPrice, JObject jSummary, JObject jStatistics, JObject jFinancial, JObject jCalendar)
        {
            int moltiplicatoreGainLoss = 100;
            JToken jToken = null;

            StockValues stock = new StockValues();
            stock.Symbol = symbol;

            if (jPrice != null)
            {
                // TryGetValue sets jToken to null for a missing key, so a token from the previous
                // lookup never carries into the next field.
                jPrice.TryGetValue(@"regularMarketPrice", out jToken);
                stock.LastPrice = GetRawDataDecimal(jToken);

                jPrice.TryGetValue(@"regularMarketOpen", out jToken);
                stock.Apertura = GetRawDataDecimal(jToken);

                jPrice.TryGetValue(@"regularMarketPreviousClose", out jToken);
                stock.Chiusura = GetRawDataDecimal(jToken);

                jPrice.TryGetValue(@"regularMarketDayLow", out jToken);
                stock.MinGiorno = GetRawDataDecimal(jToken);

                jPrice.TryGetValue(@"regularMarketDayHigh", out jToken);
                stock.MaxGiorno = GetRawDataDecimal(jToken);

                jPrice.TryGetValue(@"regularMarketVolume", out jToken);
                stock.Volume = GetRawDataDecimal(jToken);

                jPrice.TryGetValue(@"marketCap", out jToken);
                stock.Capitalizzazione = GetRawDataDecimal(jToken);

                jPrice.TryGetValue(@"regularMarketChange", out jToken);
                stock.GainLoss = GetRawDataDecimal(jToken);

                jPrice.TryGetValue(@"regularMarketChangePercent", out jToken);
                stock.GainLossPerc = GetRawDataDecimal(jToken);

                if (stock.GainLossPerc != null)
                    stock.GainLossPerc = stock.GainLossPerc * moltiplicatoreGainLoss;

                jPrice.TryGetValue(@"averageDailyVolume3Month", out jToken);
                stock.VolumeMedio3Mesi = GetRawDataDecimal(jToken);

            }

            if (jSummary != null)
            {
                jSummary.TryGetValue(@"bid", out jToken);
                stock.Denaro = GetRawDataDecimal(jToken);

                jSummary.TryGetValue(@"ask", out jToken);
                stock.Lettera = GetRawDataDecimal(jToken);

                jSummary.TryGetValue(@"trailingPE", out jToken);
                stock.RapportoPE = GetRawDataDecimal(jToken);


                jSummary.TryGetValue(@"dividendRate", out jToken);
                stock.DividendoAnnuo = GetRawDataDecimal(jToken);

                jSummary.TryGetValue(@"fiveYearAvgDividendYield", out jToken);
                stock.RendMedio5Anni = GetRawDataDecimal(jToken);

                jSummary.TryGetValue(@"fiftyTwoWeekLow", out jToken);
                stock.Min52Week = GetRawDataDecimal(jToken);

                jSummary.TryGetValue(@"fiftyTwoWeekHigh", out jToken);
                stock.Max52Week = GetRawDataDecimal(jToken);
            }

            if (jStatistics != null)
            {
                jStatistics.TryGetValue(@"trailingEps", out jToken);
                stock.EPS = GetRawDataDecimal(jToken);

                jStatistics.TryGetValue(@"forwardPE", out jToken);
                stock.PEForward = GetRawDataDecimal(jToken);

                jStatistics.TryGetValue(@"52WeekChange", out jToken);
                stock.Week52ChangePerc = GetRawDataDecimal(jToken);

                if (stock.Week52ChangePerc != null)
                    stock.Week52ChangePerc = stock.Week52ChangePerc * moltiplicatoreGainLoss;

                jStatistics.TryGetValue(@"lastFiscalYearEnd", out jToken);
                stock.DataChiusuraAnnoFiscale = GetRawDataDateTime(jToken);

                jStatistics.TryGetValue(@"mostRecentQuarter", out jToken);
                stock.DataFineUltimoTrim = GetRawDataDateTime(jToken);

                jStatistics.TryGetValue(@"floatShares", out jToken);
                stock.Flottante = GetRawDataDecimal(jToken);

                jStatistics.TryGetValue(@"sharesOutstanding", out jToken);
                stock.AzioniInCircolazione = GetRawDataDecimal(jToken);

                jStatistics.TryGetValue(@"shortRatio", out jToken);
                stock.ShortRatio = GetRawDataDecimal(jToken);
            }

            if (jFinancial != null)
            {
                jFinancial.TryGetValue(@"ebitda", out jToken);
                stock.EBITDA = GetRawDataDecimal(jToken);

                jFinancial.TryGetValue(@"totalCash", out jToken);
                stock.LiquiditaTotale = GetRawDataDecimal(jToken);

                jFinancial.TryGetValue(@"totalDebt", out jToken);
                stock.DebitiTotali = GetRawDataDecimal(jToken);

                jFinancial.TryGetValue(@"totalRevenue", out jToken);
                stock.Ricavi = GetRawDataDecimal(jToken);

                jFinancial.TryGetValue(@"grossProfits", out jToken);
                stock.UtileLordo = GetRawDataDecimal(jToken);
            }

            if (jCalendar != null)
            {
                jCalendar.TryGetValue(@"earnings", out jToken);

                // The earnings date is the first entry of earnings.earningsDate, read only when
                // earnings exists and has children.
                if (jToken != null && jToken.Count() > 0)
                {
                    jToken = jToken["earningsDate"];

                    if (jToken.Count() > 0)
                    {
                        stock.DataUtili = GetRawDataDateTime(jToken.ElementAt(0));
                    }
                }

                jCalendar.TryGetValue(@"dividendDate", out jToken);
                stock.DataDividendi = GetRawDataDateTime(jToken);

                jCalendar.TryGetValue(@"exDividendDate", out jToken);
                stock.DataExDividendo = GetRawDataDateTime(jToken);

            }


            // The label is "equal" only when the percent change is exactly 0. Otherwise it is "up"
            // for a positive GainLoss and "down" for a negative, zero or missing one, because
            // comparisons with null are false; e.g. a stock with no price block gets "down".
            if (stock.GainLossPerc == 0)
                stock.TipoGainLoss = "equal";
            else
            {
                if (stock.GainLoss > 0)
                    stock.TipoGainLoss = "up";
                else
                    stock.TipoGainLoss = "down";
            }

            return stock;
        }

        /// <summary>
        /// Expects an object with a "raw" member. It gives null when the token is missing or empty,
        /// raw is absent, or raw reads infinity in any letter case; otherwise raw rounded to
        /// numDecimaliTitolo places.
        /// </summary>
        private decimal? GetRawDataDecimal(JToken jToken)
        {
            if (jToken != null && jToken.Count() > 0 && jToken.Value<string>("raw") != null && jToken.Value<string>("raw").ToLower() != "infinity")
            {
                return Math.Round(jToken.Value<decimal>("raw"), numDecimaliTitolo);
            }
            else
                return null;
        }

        /// <summary>
        /// Uses the formatted "fmt" text rather than the raw number and converts it to a DateTime;
        /// a missing token or fmt gives null.
        /// </summary>
        private DateTime? GetRawDataDateTime(JToken jToken)
        {
            if (jToken != null && jToken.Count() > 0 && jToken.Value<string>("fmt") != null)
            {
                return jToken.Value<DateTime>("fmt");
            }
            else
                return null;
        }

        /// <summary>
        /// Recupera il Json dall'url del fornitore dati sulla base del tipo richiesto
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private JObject RecuperaDatiDaJson(string json, string tipoDati)
        {
            // Same marker cut as RecuperaHistoricalPriceJson, but the settings entry is chosen by
            // tipoDati, with an unknown type falling back to the price markers. A missing End is
            // caught by testing tagEnd directly, and the slice is parsed as a JObject.
            YahooHtmlData yahooHtmlData = Global.GlobalSettings.YahooHtmlPriceData;

            switch (tipoDati)
            {
                case "price": yahooHtmlData = Global.GlobalSettings.YahooHtmlPriceData;
                    break;

                case "statistics": yahooHtmlData = Global.GlobalSettings.YahooHtmlStatisticsData;
                    break;

                case "summary": yahooHtmlData = Global.GlobalSettings.YahooHtmlSummaryData;
                    break;

                case "financial": yahooHtmlData = Global.GlobalSettings.YahooHtmlFinancialData;
                    break;

                case "calendar": yahooHtmlData = Global.GlobalSettings.YahooHtmlCalendarData;
                    break;

                default:
                    break;

            }

            string pre = yahooHtmlData.Pre;
            string start = yahooHtmlData.Start;
            string end = yahooHtmlData.End;
            string checkText = yahooHtmlData.Check;
            if (!yahooHtmlData.CaseSensitive)
                json = json.ToLower();

            int preStart = -1;
            int tagStart = -1;
            int tagEnd = -1;
            int startPos = -1;
            int endPos = -1;

            string jsonData = "";

            // cerco il valore "pre", se dovesse restare -1 resta -1
            if (pre != "")
                preStart = json.IndexOf(pre);

            // se non ho trovato pre non lo considero nella ricerca
            if (preStart == -1)
                preStart = 0;

            // posizione iniziale del Tag
            tagStart = json.IndexOf(start, preStart);

            if (tagStart > -1)
            {
                startPos = tagStart + start.Length;

                tagEnd = json.IndexOf(end, tagStart);
                // As in the history extractor, the slice runs two characters past the start of
                // End.
                endPos = tagEnd + 2;

                if (tagEnd > -1)
                {
                    jsonData = json.Substring(startPos, endPos - startPos);

                    if (jsonData.IndexOf(checkText) > -1)
                    {
                        return JObject.Parse(jsonData);
                    }
                    else
                        return null;
                }
                else
                    return null;
            }

            return null;
        }

        #endregion


        #region "--- Divise  ---"

        /// <summary>
        /// Sends the account's instrument-list request with the bearer token and the instance
        /// timeout; errors are swallowed.
        /// </summary>
        public async Task GetElencoDivise()
        {
            List<CambioEnt> result = new List<CambioEnt>();


            credential = new NetworkCredential("", "");

            string webRequestString = Global.MapUrl("https://api-fxpractice.oanda.com/v3/accounts/" + Global.GlobalSettings.OtherOptions.Oanda_UserId + "/instruments");

            HttpClient http = new HttpClient();
            http.DefaultRequestHeaders.Add("Authorization", "Bearer" + " " + Global.GlobalSettings.OtherOptions.Oanda_AuthId );
            http.Timeout = timeout;
            string webResponseAllString = webRequestString;
            try
            {
                await http.GetStringAsync(webRequestString);
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// restituisce il cambio corrente tra due divise
        /// </summary>
        /// <param name="divisaDa"></param>
        /// <param name="divisaA"></param>
        /// <returns></returns>
        public async Task<decimal?> GetSingoloCambio(string divisaDa, string divisaA)
        {
            // Asks the pricing endpoint for divisaDa_divisaA; if that request fails, it asks for
            // the reversed pair and inverts the price. E.g. when the direct pair fails and the
            // reversed pair has a bid of 0.92, the result is 1/0.92, about 1.0870, unrounded.
            bool cambioInvertito = false;
            decimal? result = 0;

            IList<CambioEnt> resultCambi = new List<CambioEnt>();

            string changeValue = "";

            credential = new NetworkCredential("", "");

            string urlPricing = Global.MapUrl("https://api-fxpractice.oanda.com/v3/accounts/" + Global.GlobalSettings.OtherOptions.Oanda_UserId + "/pricing");

            HttpClient http = new HttpClient();
            string webResponseString = "";

            http.DefaultRequestHeaders.Add("Authorization", "Bearer" + " " + Global.GlobalSettings.OtherOptions.Oanda_AuthId);
            http.Timeout = this.timeout;

            changeValue = divisaDa + "_" + divisaA;
            string webRequestString = urlPricing + "?instruments=" + changeValue;

            try
            {
                webResponseString = await http.GetStringAsync(webRequestString);
            }
            catch (Exception)
            {
                webResponseString = null;
            }

            if (webResponseString == null)
            {
                changeValue = divisaA + "_" + divisaDa;
                webRequestString = urlPricing + "?instruments=" + changeValue;

                try
                {
                    webResponseString = await http.GetStringAsync(webRequestString);
                    // se ha letto rovescia il valore
                    cambioInvertito = true;
                }
                catch (Exception)
                {
                    webResponseString = null;
                }
            }

            // Null means both requests failed, which callers must tell apart from an actual rate.
            if (webResponseString == null)
                return null;

            // Walks the top-level properties, skips those whose value is a JValue, and returns the
            // first bid price of the first element of the first other one.
            JObject j = JObject.Parse(webResponseString);
            if (j.Count > 0)
            {
                foreach (JToken token in j.Children())
                {
                    if (token.Children().ElementAt(0).GetType().ToString().ToLower().Contains("jvalue") == false)
                    {
                        foreach (JToken token2 in token.Children().ElementAt(0))
                        {
                            result = token2["bids"].ElementAt(0).Value<decimal>("price");

                            if (cambioInvertito)
                                result = 1 / result;

                            return result;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets current rates for many currencies against the reference in one pricing request.
        /// Each known symbol becomes reference_symbol, or symbol_reference when marked inverted,
        /// joined by the encoded comma %2C; prices are then matched back to the DiviseEnt entries.
        /// </summary>
        public async Task<IList<CambioEnt>> GetCambiAttuali(string cambioDiRifrerimento, IList<string> symbols)
        {


            DiviseEnt divise = new DiviseEnt(cambioDiRifrerimento);


            IList<CambioEnt> result = new List<CambioEnt>();


            CambioEnt prezziAttuali = null;

            string stringaSymbols = "";
            DivisaEnt divisaEnt = null;
            foreach (string symbol in symbols)
            {
                string instrument = "";
                divisaEnt = divise.GetDivise.Where(d => d.DivisaA == symbol).FirstOrDefault();
                // Unknown symbols and the reference itself are left out; e.g. reference EUR with
                // EUR, USD and JPY, both known and not inverted, gives EUR_USD%2CEUR_JPY.
                if (divisaEnt != null && cambioDiRifrerimento != symbol)
                {
                    if (divisaEnt.IsInverted == false)
                        instrument = cambioDiRifrerimento + "_" + symbol;
                        else
                            instrument = symbol + "_" + cambioDiRifrerimento;

                    if (stringaSymbols != "")
                        stringaSymbols = stringaSymbols + "%2C";
                    stringaSymbols = stringaSymbols + instrument;
                }
            }

            credential = new NetworkCredential("", "");



            string webRequestString = Global.MapUrl("https://api-fxpractice.oanda.com/v3/accounts/" + Global.GlobalSettings.OtherOptions.Oanda_UserId + "/pricing");
            webRequestString = webRequestString + "?instruments=" + stringaSymbols;
       


            HttpClient http = new HttpClient();
            http.Timeout = new TimeSpan(0, 0, 15);

            http.DefaultRequestHeaders.Add("Authorization", "Bearer" + " " + Global.GlobalSettings.OtherOptions.Oanda_AuthId);
            http.Timeout = this.timeout;
            string webResponseAllString = "";

            try
            {
                webResponseAllString = await http.GetStringAsync(webRequestString);
            }
            catch(Exception ex)
            {
                // Any failure becomes the text "timeout", which makes the method return null
                // rather than an empty list.
                webResponseAllString = "timeout";
            }

            if (webResponseAllString == "timeout")
                return null;

            JObject j;

            j = JObject.Parse(webResponseAllString);
            CultureInfo culture = new CultureInfo("en-US");
            if (j.Count > 0)
            {
                foreach (JToken token in j.Children())
                {
                    // segnaposto di errore
                    if (token.Children().ElementAt(0).GetType().ToString().ToLower().Contains("jvalue") == false)
                    {
                        foreach (JToken token2 in token.Children().ElementAt(0))
                        {
                            prezziAttuali = new CambioEnt()
                            {
                                Codice = token2.Value<string>("instrument"),
                                Data = token2.Value<DateTime>("time"),
                                Valore = Math.Round(token2["bids"].ElementAt(0).Value<decimal>("price"), numDecimaliCambio),
                            };

                            // For reference_USD the second part is the looked-up currency; for an
                            // inverted USD_reference the second part equals the reference, so the
                            // first part is used. A code that does not split in two leaves both
                            // parts empty.
                            string[] symbolSplit = prezziAttuali.Codice.Split("_".ToCharArray());
                            string divisaDa = "";
                            string divisaA = "";
                            if (symbolSplit.Count() == 2)
                            {
                                divisaDa = symbolSplit.ElementAt(0);
                                divisaA = symbolSplit.ElementAt(1);
                            }

                            if (divisaA != cambioDiRifrerimento)
                            {
                                divisaEnt = divise.GetDivise.Where(d => d.DivisaA == divisaA).FirstOrDefault();
                            }
                            else
                            {
                                divisaEnt = divise.GetDivise.Where(d => d.DivisaA == divisaDa).FirstOrDefault();
                    }

                            if (divisaEnt != null)
                            {
                                prezziAttuali.Codice = divisaEnt.Key;
                                prezziAttuali.DivisaDa = divisaEnt.DivisaDa;
                                prezziAttuali.DivisaA = divisaEnt.DivisaA;
                                prezziAttuali.IsInverted = divisaEnt.IsInverted;
                                // Inverted pairs are stored as 1 divided by the already rounded
                                // bid; e.g. 1.2500 becomes 0.8.
                                if (divisaEnt.IsInverted == true)
                    {
                                    prezziAttuali.Valore = 1 / prezziAttuali.Valore;
                    }

                                result.Add(prezziAttuali);
                    }

                }
            }
            }
            }

            // Newest first by quote time.
            return result.OrderByDescending(cmb => cmb.Data).ToList();
        }

        public async Task<IList<CambioEnt>> GetStoricoCambio(DateTime dataDa, DateTime dataA, string divisaRiferimento, string divisaTo)
        {
            return await GetStoricoCambio(dataDa, dataA, divisaRiferimento, divisaTo, 0);
        }

        /// <summary>
        /// Requests daily mid-price candles for one pair. With maxCount above 0 it asks for that
        /// many candles ending at dataA, otherwise for the range from dataDa to dataA. The pair
        /// direction comes from Global.DiviseListEnt.
        /// </summary>
        public async Task<IList<CambioEnt>> GetStoricoCambio(DateTime dataDa, DateTime dataA, string divisaRiferimento, string divisaTo, int maxCount)
        {
            IList<CambioEnt> result = new List<CambioEnt>();


            string giornoDa = dataDa.Day.ToString();
            string meseDa = dataDa.Date.Month.ToString();
            string annoDa = dataDa.Date.Year.ToString();
            string giornoA = dataA.Day.ToString();
            string meseA = dataA.Date.Month.ToString();
            string annoA = dataA.Date.Year.ToString();

            string da = dataDa.ToString("yyyy-MM-dd") + "T15%3A47%3A40Z";
            string a = dataA.ToString("yyyy-MM-dd") + "T15%3A47%3A40Z";

            // These UTC strings replace the fixed-time strings built just above, so the request
            // carries the actual times of both dates converted to UTC.
            da = System.Xml.XmlConvert.ToString(dataDa, System.Xml.XmlDateTimeSerializationMode.Utc);
            a = System.Xml.XmlConvert.ToString(dataA, System.Xml.XmlDateTimeSerializationMode.Utc);

            credential = new NetworkCredential("", "");


            string key;

            // divisaTo must be listed in Global.DiviseListEnt; its IsInverted flag decides the
            // key, e.g. EUR and USD not inverted give EUR_USD.
            DivisaEnt divisaEnt = Global.DiviseListEnt.GetDivise.Where(d => d.DivisaA == divisaTo).FirstOrDefault();
            if (divisaEnt.IsInverted == false)
            {
                key = divisaRiferimento + "_" + divisaTo;
            }
            else
            {
                key = divisaTo + "_" + divisaRiferimento;
            }

            string webRequestString = Global.MapUrl("https://api-fxpractice.oanda.com/v3/accounts/" + Global.GlobalSettings.OtherOptions.Oanda_UserId + "/instruments/<instrument>/candles");
            webRequestString = webRequestString.Replace("<instrument>", key);
            webRequestString = webRequestString + "?price=M";
            webRequestString = webRequestString + "&granularity=D";

            if (maxCount > 0)
            {
                webRequestString = webRequestString + "&end=" + a;
                webRequestString = webRequestString + "&count=" + maxCount.ToString();
            }
            else
            {
                webRequestString = webRequestString + "&from=" + da;
                webRequestString = webRequestString + "&to=" + a;
            }

            HttpClient http = new HttpClient();

            http.DefaultRequestHeaders.Add("Authorization", "Bearer" + " " + Global.GlobalSettings.OtherOptions.Oanda_AuthId);
            // Requests RFC3339 time stamps, which are read as DateTime below.
            http.DefaultRequestHeaders.Add("Accept-Datetime-Format", "RFC3339");
            http.Timeout = timeout;
            string webResponseAllString = "";

            try
            {
                webResponseAllString = await http.GetStringAsync(webRequestString);
            }
            catch (Exception)
            {
                webResponseAllString = "timeout";
            }


            // A failed request gives an empty list, unlike GetCambiAttuali, which returns null.
            if(webResponseAllString == "timeout")
                 return result;

            JObject j;


            j = JObject.Parse(webResponseAllString);
            CultureInfo culture = new CultureInfo("en-US");
            if (j.Count > 0)
            {
                foreach (JToken token in j["candles"].Children())
                {
                    // Each candle's mid close c becomes a rate rounded to numDecimaliCambio; e.g.
                    // an inverted pair with c = 1.1 gives 1/1.1, rounded to 0.9091.
                    if (token.Count() > 0)
                    {
                        CambioEnt prezziAttuali = new CambioEnt()
                        {
                            Codice = key,
                            Data = token.Value<DateTime>("time"),
                            Valore = (divisaEnt.IsInverted == false ? token["mid"].Value<decimal>("c") : (1.0m / token["mid"].Value<decimal>("c")))
                        };

                        prezziAttuali.Valore = Math.Round(prezziAttuali.Valore, numDecimaliCambio);
                        result.Add(prezziAttuali);
                    }
                }
            }

            // Oldest first.
            return result.OrderBy(cmb => cmb.Data).ToList();

        }

        #endregion "--- Divise  ---"

        #region "--- Ricarcara Titoli per Descrizione --- "

        /// <summary>
        /// Accumulator written by ElaboraRicercaTitoli during both passes of ListStockByDescr.
        /// </summary>
        IList<StockEnt> ricercaTitoliList;


        public async Task<IList<StockEnt>> ListStockByDescr(string partial)
        {
            // Results from both passes go into one shared field, so concurrent calls on one
            // instance mix their results.
            ricercaTitoliList = new List<StockEnt>();
            // The first pass uses the culture's language for supported cultures and adds every
            // match; the second forces en-US and adds only symbols not already present, so
            // first-pass results come first.
            await ListStockByDescrTask(partial, true );
            await ListStockByDescrTask(partial, false);
            

            
            return ricercaTitoliList;
        }

        /// <summary>
        /// Older search against a callback-style autocomplete endpoint with the same two-pass
        /// language rule; it sends an IfModifiedSince header holding the current UTC time and
        /// passes the reply to the same parser.
        /// </summary>
        private async Task<bool> ListStockByDescrTask_old(string partial, bool primoGiro)
        {
            string webRequestString = "";
            switch (Global.CurrentCulture.Name)
            {
                case "en-US":
                case "en-GB":
                case "fr-FR":
                case "it-IT":
                case "ko-KR":
                case "de-DE":
                case "pt-BR":
                case "es-ES":
                    if (primoGiro)
                    {
                        webRequestString = "http://d.yimg.com/aq/autoc?query=" + partial +
                                "&region=US&lang=" + Global.CurrentCulture.Name +
                                "&callback=YAHOO.util.ScriptNodeDataSource.callbacks";
                    }
                    else
                    {
                        webRequestString = "http://d.yimg.com/aq/autoc?query=" + partial +
                                "&region=US&lang=" + "en-US" +
                                "&callback=YAHOO.util.ScriptNodeDataSource.callbacks";
                    }
                    break;

                default:
                    webRequestString = "http://d.yimg.com/aq/autoc?query=" + partial +
                                "&region=US&lang=" + "en-US" +   // per mercato usa il tablle lannguage di yahoo
                                "&callback=YAHOO.util.ScriptNodeDataSource.callbacks";
                    break;
            }

            


            HttpClient http = new HttpClient();
            http.Timeout = new TimeSpan(0, 0, 15);



            http.DefaultRequestHeaders.Add("IfModifiedSince", DateTime.UtcNow.ToString());


            string webResponseAllString = "";
            try
            {
                webResponseAllString = await http.GetStringAsync(Global.MapUrl(webRequestString));
            }
            catch (Exception)
            {
                webResponseAllString = "";
            }

            ElaboraRicercaTitoli(webResponseAllString, primoGiro);

            return true;
        }

        private async Task<bool> ListStockByDescrTask(string partial, bool primoGiro)
        {
            string webRequestString = "";
            // Only the listed cultures get a localized first pass; for any other culture both
            // passes send the same en-US request, so the second pass adds nothing new.
            switch (Global.CurrentCulture.Name)
            {
                case "en-US":
                case "en-GB":
                case "fr-FR":
                case "it-IT":
                case "ko-KR":
                case "de-DE":
                case "pt-BR":
                case "es-ES":
                    if (primoGiro)
                    {
                        webRequestString = "https://yfapi.net/v6/finance/autocomplete?query=" + partial +
                                "&region=US&lang=" + Global.CurrentCulture.Name;
                    }
                    else
                    {
                        webRequestString = "https://yfapi.net/v6/finance/autocomplete?query=" + partial +
                                "&region=US&lang=" + "en-US" +
                                "&callback=YAHOO.util.ScriptNodeDataSource.callbacks";
                    }
                    break;

                default:
                    webRequestString = "https://yfapi.net/v6/finance/autocomplete?query=" + partial +
                                "&region=US&lang=" + "en-US" +   // per mercato usa il tablle lannguage di yahoo
                                "&callback=YAHOO.util.ScriptNodeDataSource.callbacks";
                    break;
            }
 

            List<string> keys = new List<string>();
            keys.Add(yahooApiKey1);
            keys.Add(yahooApiKey2);
            keys.Add(yahooApiKey3);
            // Next(0, 3) gives 0, 1 or 2, one index for each key.
            int keyIndex = new Random().Next(0, 3);

            HttpClient http = new HttpClient();
            http.Timeout = new TimeSpan(0, 0, 15);



            http.DefaultRequestHeaders.Add("accept" , "application/json");
            http.DefaultRequestHeaders.Add("X-API-KEY", keys[keyIndex]);


            string webResponseAllString = "";
            try
            {
                webResponseAllString = await http.GetStringAsync(Global.MapUrl(webRequestString));
            }
            catch (Exception)
            {
                webResponseAllString = "";
            }

            // An empty reply, which is also what a failed request produces, is ignored by the
            // parser.
            ElaboraRicercaTitoli(webResponseAllString, primoGiro);

            return true;
        }

        /// <summary>
        /// Reads ResultSet from the reply, walks the entries under its values and builds one
        /// enabled StockEnt per entry. The symbol's suffix picks the exchange from
        /// StockExchangeList; an unknown suffix falls back to the app's reference currency with the
        /// suffix as market code, and no suffix means USD with no market.
        /// </summary>
        private void ElaboraRicercaTitoli(string arg, bool primoGiro)
        {
            StockExchangeList exchangeList = new StockExchangeList();

            if (arg == null || arg == "")
                return;

            StockEnt stockEnt;
            JObject j1 = JObject.Parse(arg);
            JToken jResultSet = j1["ResultSet"];
            DetailsCurrencyList detailsCurrencyList = new DetailsCurrencyList();

            foreach (JToken token in jResultSet.Values())
            {
                foreach (JToken results in token)
                {
                    stockEnt = new StockEnt()
                    {
                        Codice = results["symbol"] != null ? results.Value<string>("symbol") : "",
                        Descrizione = results["name"] != null ? results.Value<string>("name") : "",
                        MercatoRiferimento = results["exchDisp"] != null ? results.Value<string>("exchDisp") : "",
                        Tipo = results["type"] != null ? results.Value<string>("type") : "",
                        DescrizioneTipo = results["typeDisp"] != null ? results.Value<string>("typeDisp") : "",
                        IsEnabled = true
                    };

                    // The suffix includes the dot, e.g. ABC.XY gives .XY; because the test is
                    // greater than 0, a symbol starting with a dot counts as having no suffix.
                    int suffixStart = stockEnt.Codice.IndexOf(".");

                    if (suffixStart > 0)
                    {
                        string yahooExchangeCode = stockEnt.Codice.Substring(suffixStart);

                        StockExchangeItem exchangeItem = null;
                        if (exchangeList.ContainsKey(yahooExchangeCode))
                            exchangeItem = exchangeList[yahooExchangeCode];

                        if (exchangeItem != null)
                        {
                            stockEnt.Divisa = exchangeItem.Divisa;
                            stockEnt.CodiceMkt = exchangeItem.Codice;
                            stockEnt.DescrizioneMkt = exchangeItem.Descrizione;
                            stockEnt.DivisoreDivisa = exchangeItem.Divisore;
                        }
                        else
                        {
                            stockEnt.Divisa = Global.ImpostazioniApp.DivisaDiRiferimento;
                            stockEnt.CodiceMkt = yahooExchangeCode;
                            stockEnt.DescrizioneMkt = "<Undefined>";
                        }

                    }
                    else
                    {
                        stockEnt.Divisa = "USD";
                        stockEnt.CodiceMkt = "";
                        stockEnt.DescrizioneMkt = "";
                    }


                    // Entries without a code are dropped. Duplicates are skipped only on the
                    // second pass, so repeats within the first reply stay.
                    if (stockEnt.Codice != "" && (primoGiro || !ricercaTitoliList.Any(t => t.Codice == stockEnt.Codice)))
                    {
                        ricercaTitoliList.Add(stockEnt);
                    }
                }
            }

        }

        #endregion


        #region "--- Intraday Spread ---"

        /// <summary>
        /// Downloads the page at the entity's link and scrapes two values from its HTML. After the
        /// first occurrence of the spread heading, matched in any letter case, the text after the
        /// next valore marker up to &lt;/div&gt; is read as a number, then the text after the next
        /// ora marker as a time. Flags record which parts were found.
        /// </summary>
        public async Task<IntradaySpreadEnt> GetIntradaySpreadValue(SpreadEnt intraDayEnt)
        {
            string codeForSearch = "";
            int codeForSearchLenght = 0;

            IntradaySpreadEnt intradaySpreadEnt = new IntradaySpreadEnt();

            HttpClient client = new HttpClient();

            HttpResponseMessage response = await client.GetAsync(new Uri(Global.MapUrl(intraDayEnt.Link), UriKind.Absolute));
            string result = await response.Content.ReadAsStringAsync();

            int startPosition = -1;
            int endPosition = -1;


            startPosition = result.ToLower().IndexOf("spread btp-bund 10y");
            codeForSearch = "valore\">";
            codeForSearchLenght = codeForSearch.Length;
            // Adding one skips one more character after the marker, e.g. for the 8-character
            // valore"> the value starts 9 characters after the match.
            codeForSearchLenght += 1;


            if (startPosition > -1)
                startPosition = result.IndexOf(codeForSearch, startPosition);

            if (startPosition > -1)
                endPosition = result.IndexOf("</div>", startPosition);

            if (endPosition > -1)
            {
                string ricerca = result.Substring(startPosition + codeForSearchLenght, endPosition - (startPosition + codeForSearchLenght));
                intradaySpreadEnt.ValoreIsEnabled = true;
                double dVal = 0;
                // Commas become dots and parsing uses en-US, so 123,45 reads as 123.45; a failed
                // parse leaves 0 while ValoreIsEnabled is still true.
                double.TryParse(ricerca.Trim().Replace(",",".") , System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("en-US"), out dVal);
                intradaySpreadEnt.Valore = dVal;
            }


            codeForSearch = "ora\">";
            codeForSearchLenght = codeForSearch.Length;
            codeForSearchLenght += 1;
            endPosition = -1;

            // The time marker is searched from where the value search stopped; if that search
            // failed, the time is not read either.
            if (startPosition > -1)
                startPosition = result.IndexOf(codeForSearch, startPosition);

            if (startPosition > -1)
                endPosition = result.IndexOf("</div>", startPosition);

            if (endPosition > -1)
            {
                string ricerca = result.Substring(startPosition + codeForSearchLenght, endPosition - (startPosition + codeForSearchLenght));
                intradaySpreadEnt.OrarioIsEnabled = true;
                DateTime dt = DateTime.Now;
                // TryParse uses the current culture; on failure dt becomes DateTime.MinValue
                // rather than the Now it held, because the out parameter is overwritten. A bare
                // time such as 17:35 gets today's date.
                DateTime.TryParse(ricerca.Trim(), out dt);
                intradaySpreadEnt.Orario = dt;
            }

            return intradaySpreadEnt;
        }


        #endregion

        #region "--- Migliori Peggiori ---"

        public async Task<List<StockEnt>> LeggiMiglioriPeggiori(MiglioriPeggioriEnt miglioriPeggioriEnt, string codiceTitolo)
        {
            List<StockEnt> result = new List<StockEnt>();


            HttpClient client = new HttpClient();
            string htmlResult = "";

            // These are process-wide settings; the certificate callback is added again on each
            // call, and TLS 1.2 is set as the only protocol.
            System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


            string linkUrl = miglioriPeggioriEnt.Link;
            // When enabled, the stock code is appended after a backslash.
            if(miglioriPeggioriEnt.AddCodeToLink)
                linkUrl= miglioriPeggioriEnt.Link + @"\" + codiceTitolo;

            try
            {
                HttpResponseMessage response = await client.GetAsync(new Uri(Global.MapUrl(linkUrl), UriKind.Absolute));
                htmlResult = await response.Content.ReadAsStringAsync();
            }
            catch
            {
                htmlResult = "";
            }

            if (htmlResult != null && htmlResult != "")
            {
                result = MiglioriPeggioriHtmlToStockEnt(htmlResult, miglioriPeggioriEnt);
            }

            return result;
        }

        private static bool ValidateRemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
                // Accepts a certificate only when no policy error was reported.
                return error == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Slices the HTML from the first start tag to the first end tag, then reads from the first
        /// [ to the first ] within that slice as a JSON array. Each EQUITY entry becomes a StockEnt
        /// with symbol, currency, short name, price and percent change.
        /// </summary>
        private List<StockEnt> MiglioriPeggioriHtmlToStockEnt(string html, MiglioriPeggioriEnt miglioriPeggioriEnt)
        {
            List<StockEnt> result = new List<StockEnt>();

            string startSearch = miglioriPeggioriEnt.StartQuote_Tag;
            string endSearch = miglioriPeggioriEnt.EndQuote_Tag;
            int startSearchPosition = -1;
            int endSearchPosition = -1;
            string quotes = "";

            startSearchPosition = html.IndexOf(startSearch);
            endSearchPosition = html.IndexOf(endSearch);
            if (startSearchPosition > -1 && endSearchPosition > -1)
            {
                quotes = html.Substring(startSearchPosition, endSearchPosition - startSearchPosition);
            }
            else
            {
                return result;
            }


            startSearchPosition = quotes.IndexOf("[");
            if (startSearchPosition == -1)
                return result;

            endSearchPosition = quotes.IndexOf("]");
            if (endSearchPosition == -1)
                return result;


            JToken jsonArrray = JToken.Parse(quotes.Substring(startSearchPosition, endSearchPosition - startSearchPosition + 1));

            foreach (JToken jquote in jsonArrray)
            {
                if (((jquote["quoteType"] != null ? jquote["quoteType"].ToString() : "").ToUpper() == "EQUITY"))
                {
                    StockEnt stockEnt = new StockEnt();

                    stockEnt.Codice = jquote["symbol"] != null ? jquote["symbol"].ToString() : "";
                    stockEnt.Divisa = jquote["currency"] != null ? jquote["currency"].ToString() : "";
                    stockEnt.Descrizione = jquote["shortName"] != null ? jquote["shortName"].ToString() : "";
                    // Raw values are written and parsed with the invariant culture, so a raw 12.5
                    // stays 12.5 under a comma-decimal culture; a missing value becomes 0.
                    stockEnt.Valore = jquote["regularMarketPrice"] != null && jquote["regularMarketPrice"]["raw"] != null ? decimal.Parse(((JValue)jquote["regularMarketPrice"]["raw"]).ToString(CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture) : 0;
                    stockEnt.Percentuale = jquote["regularMarketChangePercent"] != null && jquote["regularMarketChangePercent"]["raw"] != null ? decimal.Parse(((JValue)jquote["regularMarketChangePercent"]["raw"]).ToString(CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture) : 0;
                    // For an Italian UI only codes ending in .mi, in any case, are kept. Both
                    // branches need code, name and currency, and exclude names starting with VON
                    // or BPA.
                    if (Global.TwoLetterLanguage == "it")
                    {
                        if (stockEnt.Codice != "" && stockEnt.Descrizione != "" && stockEnt.Divisa != "" && stockEnt.Descrizione.StartsWith("VON") == false && stockEnt.Descrizione.StartsWith("BPA") == false && stockEnt.Codice.ToLower().EndsWith(".mi") == true)
                            result.Add(stockEnt);
                    }
                    else
                    if (stockEnt.Codice != "" && stockEnt.Descrizione != "" && stockEnt.Divisa != "" && stockEnt.Descrizione.StartsWith("VON") == false && stockEnt.Descrizione.StartsWith("BPA") == false)
                        result.Add(stockEnt);
                }
            }

            return result;
        }








        #endregion
    }
}
