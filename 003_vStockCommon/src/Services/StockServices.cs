/*
 * Fetches stock quotes for one or more symbols and maps each returned security into a StockValues
 * record. When utilizzaApi is false both overloads hand the call to the base class; otherwise the
 * single-symbol overload wraps its symbol in a list and delegates to the list overload. The list
 * overload issues one batched query through YahooService and copies each non-null field. Progress
 * goes through EventoStockProgress before the query and around each mapped security, using the
 * requested symbol count as the total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using vStock.Common.Services;
using vStock.Common.Entities;
using vStock.Common.Utils;

using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using PCLStorage;
using Newtonsoft.Json.Converters;

namespace vStock.Common.Services
{
    public class StockServices : BaseStockServices, IStockService
    {
        private string tipoRichiesta;
        TimeSpan timeout;
        private bool isBackgroundJob;

        /// <summary>
        /// Selects the quote source for both GetStockQuote overloads; it starts as true, so the
        /// YahooService path runs unless the field is changed.
        /// </summary>
        private bool utilizzaApi = true;
        
        // Costruttore
        public StockServices()
        {
            // Every constructor sets the same 15-second timeout (0 hours, 0 minutes, 15 seconds).
            timeout = new TimeSpan(0, 0, 15);
            isBackgroundJob = false;
        }

        public StockServices(string tipoRichiesta)
        {
            this.tipoRichiesta = tipoRichiesta;
            timeout = new TimeSpan(0, 0, 15);
            isBackgroundJob = false;
        }

        public StockServices(string tipoRichiesta, bool isBackgroundJob)
        {
            this.tipoRichiesta = tipoRichiesta;
            timeout = new TimeSpan(0, 0, 15);
            this.isBackgroundJob = isBackgroundJob;
        }

        public async Task<IList<StockValues>> GetStockQuote(string symbol)
        {
            if (!utilizzaApi)
            {
                return await base.GetStockQuote(symbol);
            }
            else
            {
                // A one-element list lets the single-symbol call reuse the list overload's
                // mapping, so the caller still receives a list.
                IList<string> lista = new List<string>();
                lista.Add(symbol);
                return await GetStockQuote(lista);
            }
        }
        
        public async Task<IList<StockValues>> GetStockQuote(IList<string> symbolList)
        {
            if (!utilizzaApi)
            {
                return await base.GetStockQuote(symbolList);
            }
            else
            {
                 
                // An empty request returns an empty list before any progress event or network
                // query happens.
                if (symbolList.Count == 0) {
                    return new List<StockValues>();
                }

                IList<StockValues> result = new List<StockValues>();

                // Decimal places used when rounding the daily percentage change.
                int numDecimaliTitolo = 2;

                EventoStockProgress(0, symbolList.Count(), "");

                // All symbols go out in a single request; the result holds one entry per security
                // in response.Values, which need not match the requested count or order.
                var response = await YahooService.Symbols(symbolList.ToArray()).QueryAsync();

                foreach (Security security in response.Values)
                {
                    // Reported before the current security is added, so the first value is the
                    // number of securities already mapped.
                    EventoStockProgress(result.Count(), symbolList.Count(), "");

                    StockValues sv = new StockValues();

                    // Each field is copied only when the response supplies it, so the nullable
                    // casts below never run on a missing value and absent data keeps the
                    // StockValues default.
                    if (security.Symbol != null)
                    {
                        sv.Symbol = security.Symbol;
                    }
                    if (security.RegularMarketPrice != null)
                    {
                        sv.LastPrice = (decimal)security.RegularMarketPrice;
                    }
                    if (security.RegularMarketChangePercent != null)
                    {
                        sv.GainLossPerc = (decimal)security.RegularMarketChangePercent;
                        // Decimal Math.Round uses banker's rounding by default: 1.23456 becomes
                        // 1.23, and 0.125 becomes 0.12.
                        sv.GainLossPerc = Math.Round(sv.GainLossPerc.Value, numDecimaliTitolo);
                    }
                    if (security.RegularMarketChange != null)
                    {
                        sv.GainLoss = (decimal)security.RegularMarketChange;
                    }
                    // Direction label derived from the absolute change: 0 gives "equal", 0.8 gives
                    // "up", -0.5 gives "down".
                    if (sv.GainLoss == 0)
                    {
                        sv.TipoGainLoss = "equal";
                    }
                    else if (sv.GainLoss > 0)
                    {
                        sv.TipoGainLoss = "up";
                    }
                    else
                    {
                        sv.TipoGainLoss = "down";
                    }
                    if (security.RegularMarketPreviousClose != null)
                    {
                        sv.Chiusura = (decimal)security.RegularMarketPreviousClose;
                    }
                    if (security.RegularMarketOpen != null)
                    {
                        sv.Apertura = (decimal)security.RegularMarketOpen;
                    }
                    if (security.RegularMarketDayLow != null)
                    {
                        sv.MinGiorno = (decimal)security.RegularMarketDayLow;
                    }
                    if (security.RegularMarketDayHigh != null)
                    {
                        sv.MaxGiorno = (decimal)security.RegularMarketDayHigh;
                    }
                    if (security.RegularMarketVolume != null)
                    {
                        sv.Volume = (decimal)security.RegularMarketVolume.Value;
                    }
                    if (security.MarketCap != null)
                    {
                        sv.Capitalizzazione = (decimal)security.MarketCap.Value;
                    }
                    if (security.TrailingPE != null)
                    {
                        sv.RapportoPE = (decimal)security.TrailingPE;
                    }
                    if (security.SharesOutstanding != null)
                    {
                        sv.Flottante = (decimal)security.SharesOutstanding.Value;
                    }
                    if (security.FiftyTwoWeekHighChangePercent != null)
                    {
                        sv.Week52ChangePerc = (decimal)security.FiftyTwoWeekHighChangePercent;
                        // Kept to three decimals: 0.12345 becomes 0.123.
                        sv.Week52ChangePerc = Math.Round(sv.Week52ChangePerc.Value, 3);
                    }
                    

                    result.Add(sv);

                    // Reported after adding, so for three symbols the last event reads 3 of 3.
                    EventoStockProgress(result.Count(), symbolList.Count(), "");
                }

                return result;
            }
        }
    }
}
