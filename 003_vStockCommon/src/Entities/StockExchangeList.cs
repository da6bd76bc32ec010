/*
 * Builds a lookup table that maps exchange suffix codes to StockExchangeItem records holding each
 * exchange's currency, country, description and divisor. StockExchangeList is itself a Dictionary
 * keyed by the item's Codice, and its constructor fills every entry, so a new instance is ready to
 * query with no further calls. Keys use the default ordinal, case-sensitive string comparer, so a
 * lookup must pass the suffix exactly as stored, leading dot included. The table stays an ordinary
 * mutable dictionary, so callers can still add or remove entries.
 */
using System.Collections.Generic;

namespace vStock.Common.Entities
{
    /// <summary>
    /// Lista dei codici degli Exchange per Yahoo
    /// </summary>
    public class StockExchangeList : Dictionary<string, StockExchangeItem>
    {
        /// <summary>
        /// Each entry follows the same steps: create a new item, set its properties, then Add it
        /// under its own Codice. Add throws ArgumentException on a repeated key, so every Codice
        /// below must differ from all the others, or construction fails at that point.
        /// </summary>
        public StockExchangeList()
        {
            StockExchangeItem exchangeCode = new StockExchangeItem();
            // Dictionary rejects only a null key, so the empty string is a valid key; only a
            // lookup with an empty string finds it.
            exchangeCode.Codice = "";				// American Stock Exchange
            exchangeCode.Divisa = "USD";
            exchangeCode.Descrizione = "American Stock Exchange";
            exchangeCode.Paese = "United States of America";
            // Add is used rather than the indexer, so a duplicate key throws instead of silently
            // replacing the earlier entry.
            Add(exchangeCode.Codice, exchangeCode);

            // The local variable is reused for every entry, but each block assigns a new
            // StockExchangeItem first. Without this, every key would point to one shared object
            // holding the last values set.
            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".CBT";				// Chicago Board of Trade
            exchangeCode.Divisa = "USD";
            exchangeCode.Descrizione = "Chicago Board of Trade";
            // The American boards share Divisa and Paese; only Codice and Descrizione tell them
            // apart, and only Codice has to be unique.
            exchangeCode.Paese = "United States of America";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".CME";				// Chicago Mercantile Exchange
            exchangeCode.Divisa = "USD";
            exchangeCode.Descrizione = "Chicago Mercantile Exchange";
            exchangeCode.Paese = "United States of America";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".NYB";				// New York Board of Trade
            exchangeCode.Divisa = "USD";
            exchangeCode.Descrizione = "New York Board of Trade";
            exchangeCode.Paese = "United States of America";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".CMX";				// New York Commodities Exchange
            exchangeCode.Divisa = "USD";
            exchangeCode.Descrizione = "New York Commodities Exchange";
            exchangeCode.Paese = "United States of America";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".NYM";				// New York Mercantile Exchange
            exchangeCode.Divisa = "USD";
            exchangeCode.Descrizione = "New York Mercantile Exchange";
            exchangeCode.Paese = "United States of America";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // Suffix lengths after the dot vary from one letter, as in .V, to three, as in .CBT,
            // so a caller cannot assume a fixed suffix length.
            exchangeCode.Codice = ".OB";				// OTC Bulletin Board Market
            exchangeCode.Divisa = "USD";
            exchangeCode.Descrizione = "OTC Bulletin Board Market";
            exchangeCode.Paese = "United States of America";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".PK";				// Pink Sheets
            exchangeCode.Divisa = "USD";
            exchangeCode.Descrizione = "Pink Sheets";
            exchangeCode.Paese = "United States of America";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".BA";				// Buenos Aires Stock Exchange
            exchangeCode.Divisa = "ARS";
            exchangeCode.Descrizione = "Buenos Aires Stock Exchange";
            exchangeCode.Paese = "Argentina";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // .VI and .V further down are separate keys; an exact lookup for ".V" never returns
            // this entry.
            exchangeCode.Codice = ".VI";				// Vienna Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Vienna Stock Exchange";
            exchangeCode.Paese = "Austria";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".AX";				// Australian Stock Exchange
            exchangeCode.Divisa = "AUD";
            exchangeCode.Descrizione = "Australian Stock Exchange";
            exchangeCode.Paese = "Australia";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".SA";				// BOVESPA - Sao Paolo Stock Exchange
            exchangeCode.Divisa = "BRL";
            exchangeCode.Descrizione = "BOVESPA - Sao Paolo Stock Exchange";
            exchangeCode.Paese = "Brazil";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // Toronto and the TSX Venture entry both use CAD and the same country, yet .TO and .V
            // are unrelated keys.
            exchangeCode.Codice = ".TO";				// Toronto Stock Exchange
            exchangeCode.Divisa = "CAD";
            exchangeCode.Descrizione = "Toronto Stock Exchange";
            exchangeCode.Paese = "Canada";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // As a one-letter key, .V matches only the exact string ".V", because no prefix
            // matching happens.
            exchangeCode.Codice = ".V";					// TSX Venture Exchange
            exchangeCode.Divisa = "CAD";
            exchangeCode.Descrizione = "TSX Venture Exchange";
            exchangeCode.Paese = "Canada";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".SN";				// Santiago Stock Exchanget
            exchangeCode.Divisa = "CLP";
            exchangeCode.Descrizione = "Santiago Stock Exchanget";
            exchangeCode.Paese = "Chile";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // Divisa and Paese may repeat across keys: both Chinese exchanges carry CNY under the
            // different keys .SS and .SZ.
            exchangeCode.Codice = ".SS";				// Shanghai Stock Exchange
            exchangeCode.Divisa = "CNY";
            exchangeCode.Descrizione = "Shanghai Stock Exchange";
            exchangeCode.Paese = "China";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".SZ";				// Shenzhen Stock Exchange
            exchangeCode.Divisa = "CNY";
            exchangeCode.Descrizione = "Shenzhen Stock Exchange";
            exchangeCode.Paese = "China";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".CO";				// Copenhagen Stock Exchange
            exchangeCode.Divisa = "DKK";
            exchangeCode.Descrizione = "Copenhagen Stock Exchange";
            exchangeCode.Paese = "Denmark";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // Euronext and Paris share country and currency; the dictionary holds both because
            // only Codice serves as the key.
            exchangeCode.Codice = ".NX";				// Euronext
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Euronext";
            exchangeCode.Paese = "France";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".PA";				// Paris Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Paris Stock Exchange";
            exchangeCode.Paese = "France";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // Nine consecutive German entries share Paese and Divisa. To list exchanges by
            // country, a caller has to scan Values, because the dictionary indexes by Codice only.
            exchangeCode.Codice = ".BE";				// Berlin Stock Exchang
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Berlin Stock Exchang";
            exchangeCode.Paese = "Germany";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".BM";				// Bremen Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Bremen Stock Exchange";
            exchangeCode.Paese = "Germany";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".DU";				// Dusseldorf Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Dusseldorf Stock Exchange";
            exchangeCode.Paese = "Germany";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".F";					// Frankfurt Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Frankfurt Stock Exchange";
            exchangeCode.Paese = "Germany";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".HM";				// Hamburg Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Hamburg Stock Exchange";
            exchangeCode.Paese = "Germany";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".HA";				// Hanover Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Hanover Stock Exchange";
            exchangeCode.Paese = "Germany";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".MU";				// Munich Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Munich Stock Exchange";
            exchangeCode.Paese = "Germany";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".SG";				// Stuttgart Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Stuttgart Stock Exchange";
            exchangeCode.Paese = "Germany";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".DE";				// XETRA Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "XETRA Stock Exchange";
            exchangeCode.Paese = "Germany";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".HK";				// Hong Kong Stock Exchange
            exchangeCode.Divisa = "HKD";
            exchangeCode.Descrizione = "Hong Kong Stock Exchange";
            exchangeCode.Paese = "Hong Kong";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // The two Indian exchanges both use INR. Paese is written in upper case here while the
            // other countries use mixed case, so code comparing Paese should not assume one
            // casing.
            exchangeCode.Codice = ".BO";				// Bombay Stock Exchange
            exchangeCode.Divisa = "INR";
            exchangeCode.Descrizione = "Bombay Stock Exchange";
            exchangeCode.Paese = "INDIA";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".NS";				// National Stock Exchange of India
            exchangeCode.Divisa = "INR";
            exchangeCode.Descrizione = "National Stock Exchange of India";
            exchangeCode.Paese = "INDIA";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".JK";				// Jakarta Stock Exchange
            exchangeCode.Divisa = "IDR";
            exchangeCode.Descrizione = "Jakarta Stock Exchange";
            exchangeCode.Paese = "Indonesia";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".TA";				// Tel Aviv Stock Exchange
            exchangeCode.Divisa = "ILS";
            exchangeCode.Descrizione = "Tel Aviv Stock Exchange";
            exchangeCode.Paese = "Israel";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // The key is upper case, so with the default comparer a lower-case ".mi" suffix finds
            // nothing; callers have to match this casing before looking up.
            exchangeCode.Codice = ".MI";				// Milan Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Milan Stock Exchange";
            exchangeCode.Paese = "Italy";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // ".?" is an ordinary string key. Dictionary lookups do no pattern matching, so the
            // question mark matches only itself.
            exchangeCode.Codice = ".?";						// Nikkei Indices
            exchangeCode.Divisa = "JPY";
            exchangeCode.Descrizione = "Nikkei Indices";
            exchangeCode.Paese = "Japan";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".MX";				// Mexico Stock Exchange
            exchangeCode.Divisa = "MXN";
            exchangeCode.Descrizione = "Mexico Stock Exchange";
            exchangeCode.Paese = "Mexico";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".AS";				// Amsterdam Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Amsterdam Stock Exchange";
            exchangeCode.Paese = "Netherlands";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".NZ";				// New Zealand Stock Exchange
            exchangeCode.Divisa = "NZD";
            exchangeCode.Descrizione = "New Zealand Stock Exchange";
            exchangeCode.Paese = "New Zealand";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".OL";				// Oslo Stock Exchange
            exchangeCode.Divisa = "NOK";
            exchangeCode.Descrizione = "Oslo Stock Exchange";
            exchangeCode.Paese = "Norway";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".SI";				// Singapore Stock Exchange
            exchangeCode.Divisa = "SGD";
            exchangeCode.Descrizione = "Singapore Stock Exchange";
            exchangeCode.Paese = "Singapore";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // .KS and .KQ both map to KRW and the same country under distinct keys.
            exchangeCode.Codice = ".KS";				// Korea Stock Exchange
            exchangeCode.Divisa = "KRW";
            exchangeCode.Descrizione = "Korea Stock Exchange";
            exchangeCode.Paese = "South Korea";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".KQ";				// KOSDAQ
            exchangeCode.Divisa = "KRW";
            exchangeCode.Descrizione = "KOSDAQ";
            exchangeCode.Paese = "South Korea";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".BC";				// Barcelona Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Barcelona Stock Exchange";
            exchangeCode.Paese = "Spain";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".BI";				// Bilbao Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Bilbao Stock Exchange";
            exchangeCode.Paese = "Spain";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // .MF and .MC carry identical Descrizione text. Descriptions need not be unique, so
            // mapping a description back to a key can yield more than one match.
            exchangeCode.Codice = ".MF";				// Madrid Fixed Income Market
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Madrid Fixed Income Market";
            exchangeCode.Paese = "Spain";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".MC";				// Madrid Fixed Income Market
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Madrid Fixed Income Market";
            exchangeCode.Paese = "Spain";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".MA";				// Madrid Stock Exchange
            exchangeCode.Divisa = "EUR";
            exchangeCode.Descrizione = "Madrid Stock Exchange";
            exchangeCode.Paese = "Spain";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".ST";				// Stockholm Stock Exchange
            exchangeCode.Divisa = "SEK";
            exchangeCode.Descrizione = "Stockholm Stock Exchange";
            exchangeCode.Paese = "Sweden";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".SW";				// Swiss Exchange
            exchangeCode.Divisa = "CHF";
            exchangeCode.Descrizione = "Swiss Exchange";
            exchangeCode.Paese = "Switzerland";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // .TWO and .TW overlap as strings, but lookups compare whole keys. ".TW" returns the
            // Taiwan Stock Exchange and never the OTC entry, so a caller that extracts a suffix
            // must take all of it.
            exchangeCode.Codice = ".TWO";				// Taiwan OTC Exchange	
            exchangeCode.Divisa = "TWD";
            exchangeCode.Descrizione = "Taiwan OTC Exchange";
            exchangeCode.Paese = "Taiwan";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".TW";				// Taiwan Stock Exchange
            exchangeCode.Divisa = "TWD";
            exchangeCode.Descrizione = "Taiwan Stock Exchange";
            exchangeCode.Paese = "Taiwan";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // ".??" is likewise a literal key, matched only by the same two-question-mark string.
            exchangeCode.Codice = ".??";						// FTSE Indices
            exchangeCode.Divisa = "GBP";
            exchangeCode.Descrizione = "FTSE Indices";
            exchangeCode.Paese = "United Kingdom";
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            exchangeCode.Codice = ".L";					// London Stock Exchange
            exchangeCode.Divisa = "GBP";
            exchangeCode.Descrizione = "London Stock Exchange";
            exchangeCode.Paese = "United Kingdom";
            // This is the only Divisore set in the table; every other entry keeps the default of
            // 1. If a value is divided by Divisore, 12345 becomes 123.45 for this exchange and
            // stays 12345 for the rest.
            exchangeCode.Divisore = 100;
            Add(exchangeCode.Codice, exchangeCode);

            exchangeCode = new StockExchangeItem();
            // .T is a second Japanese entry after .?, with the same Paese under a different
            // Codice. It is also separate from .TO, .TW and .TWO, which only share its first
            // letter.
            exchangeCode.Codice = ".T";					// Tokio Stock Exchange
            exchangeCode.Divisa = "JPY";
            exchangeCode.Descrizione = "Tokio Stock Exchange";
            exchangeCode.Paese = "Japan";
            // This is the last Add. When the constructor returns, the table holds every entry
            // above, and nothing freezes it against later changes.
            Add(exchangeCode.Codice, exchangeCode);
        }
    }
}
