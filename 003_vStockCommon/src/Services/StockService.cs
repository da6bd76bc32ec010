using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Flurl;
using Flurl.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using vStock.Common.Entities;

using System.Net.Http;

namespace vStock.Common.Services
{
    /// <summary>
    /// Delegate evento per il passaggio della percentuale di completamento
    /// </summary>
    public delegate void StockProgressDelegate(Object source, StockProgressEventArgs e);

    /// <summary>
    /// Contract for quote, history, news, exchange-rate and best/worst lookups. Progress of long
    /// reads is reported through StockProgressEvent rather than return values.
    /// </summary>
    public interface IStockService
    {
        /// <summary>
        /// Restituisce le info di un titolo
        /// </summary>
        /// <param name="stock">Titolo</param>
        /// <returns></returns>
        Task<string> GetInfoStock(StockEnt stock);

        /// <summary>
        /// Restituisce i valori di stock. 
        /// </summary>
        /// <param name="symbol">Title ID</param>
        /// <returns></returns>
        Task<IList<StockValues>> GetStockQuote(String symbol);

        /// <summary>
        /// Restituisce i valori di una lista di stock
        /// </summary>
        /// <param name="symbolList">Lista di titoli</param>
        /// <returns></returns>
        Task<IList<StockValues>> GetStockQuote(IList<String> symbolList);

        /// <summary>
        /// Restituisce i valori di stock. In alternativa a <see cref="GetStockQuote"/> è in grado di restituire più dati (Bid/Ask, ranges, ...)
        /// </summary>
        /// <param name="symbol">Title ID</param>
        /// <param name="indice">If true, <paramref name="symbol"/> contiene una lista di titoli separati da virgola da interrogare in cui i relativi dati da restituire sono molto limitati</param>
        /// <returns></returns>
        Task<IList<StockValues>> GetStockQuoteComplete(String symbol, bool indice);
        /// <summary>
        /// List overload of GetStockQuoteComplete; when indici is true the returned data is as
        /// limited as for the comma-separated single-string form.
        /// </summary>
        Task<IList<StockValues>> GetStockQuoteComplete(IList<String> symbol, bool indici);

        /// <summary>
        /// Evento a cui viene notificata la percentuale di completamento
        /// </summary>
        event StockProgressDelegate StockProgressEvent;

        /// <summary>
        /// Restituisce lo storico di <paramref name="symbol"/> per un numero massimo di <paramref name="numeroGiorni"/> a partire dalla data <paramref name="dataA"/>
        /// </summary>
        /// <param name="symbol">Title ID</param>
        /// <param name="dataA">Data di fine</param>
        /// <param name="numeroGiorni">Massimo numero di giorni di cui cercare i valori storici</param>
        /// <returns></returns>
        Task<IList<StockHistoricalValues>> GetStorico(String symbol, DateTime dataA, int numeroGiorni);

        /// <summary>
        /// Costiuisce l'url da interrogare per lo storico di un titolo
        /// </summary>
        /// <param name="stock">Title</param>
        /// <param name="dataStorico"></param>
        /// <param name="numeroGiorni"></param>
        /// <returns></returns>
        string GetUrlForHistorialQuote(StockEnt stock, DateTime dataStorico, int numeroGiorni);

        /// <summary>
        /// Restituisce i prezzi relativi allo storico di un titolo
        /// </summary>
        /// <param name="htmlPage">Contenuto di mnet.it</param>
        /// <returns></returns>
        Task<IList<PrezzoEnt>> GetStockHistoricalQuote(String htmlPage, String cookiesHeader, StockEnt stock, DateTime dataStorico);

        /// <summary>
        /// Restituisce il minimo valore storico ricercato
        /// </summary>
        /// <returns></returns>
        decimal GetPrezzoStoricoMinimo();

        /// <summary>
        /// Restituisce il massimo valore storico ricercato
        /// </summary>
        /// <returns></returns>
        decimal GetPrezzoStoricoMassimo();

        /// <summary>
        /// Restituisce le news relative a <paramref name="stock"/>
        /// </summary>
        /// <param name="stock">Title</param>
        /// <returns></returns>
        Task<IList<RssItem>> GetNotizieTitolo(StockEnt stock, String source);

        /// <summary>
        /// Restituisce la lista dei titoli la cui descrizione contiene <paramref name="partial"/>
        /// </summary>
        /// <param name="partial">Descrizione parziale da ricercare</param>
        /// <returns></returns>
        Task<IList<StockEnt>> ListStockByDescr(String partial);

        /// <summary>
        /// Restituisce l'attuale cambio da <paramref name="divisaDa"/> a <paramref name="divisaA"/>
        /// </summary>
        /// <param name="divisaDa">Symbol da cambiare</param>
        /// <param name="divisaA">Symbol di cambio</param>
        /// <returns></returns>
        Task<Nullable<decimal>> GetSingoloCambio(String divisaDa, String divisaA);

        /// <summary>
        /// Restituisce l'elenco delle divise/valute
        /// </summary>
        /// <returns></returns>
        Task GetElencoDivise();

        /// <summary>
        /// Returns current rates of each currency in divisa against the reference currency
        /// cambioRif.
        /// </summary>
        Task<IList<CambioEnt>> GetCambiAttuali(String cambioRif, IList<String> divisa);
        /// <summary>
        /// Rate history from symbolFrom to symbolTo between dataDa and dataA, with no limit on the
        /// number of entries.
        /// </summary>
        Task<IList<CambioEnt>> GetStoricoCambio(DateTime dataDa, DateTime dataA, String symbolFrom, String symbolTo);

        /// <summary>
        /// Same history, but returns at most maxCount entries.
        /// </summary>
        Task<IList<CambioEnt>> GetStoricoCambio(DateTime dataDa, DateTime dataA, String symbolFrom, String symbolTo, int maxCount);

        /// <summary>
        /// Assegna il valore agli oggetti corretti e calcola se il valore è in fase di ribasso o rialzo
        /// </summary>
        /// <returns></returns>
        Task<IntradaySpreadEnt> GetIntradaySpreadValue(SpreadEnt intraDayEnt);

        /// <summary>
        /// Restituisce una lista di oggetti relativi ai migliori/peggiori titoli per la lista preferita e un singolo titolo.
        /// </summary>
        /// <param name="miglioriPeggioriEnt">Tipo di lista dei migliori/Peggiori</param>
        /// <param name="codiceTitolo">Codice da analizzare</param>
        /// <returns></returns>

        Task<List<StockEnt>> LeggiMiglioriPeggiori(MiglioriPeggioriEnt miglioriPeggioriEnt, string codiceTitolo);
    }
}
