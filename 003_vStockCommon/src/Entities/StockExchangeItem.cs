/*
 * Holds one exchange's code, currency, country, description and divisor as plain get/set
 * properties over backing fields. The string fields start empty and the divisor starts at 1, so an
 * item whose properties are never assigned returns empty strings rather than null.
 */
namespace vStock.Common.Entities
{
    public class StockExchangeItem
    {
        private string _codice = "";
        private string _divisa = "";
        private string _paese = "";
        private string _descrizione = "";
        private int _divisore = 1;

        public StockExchangeItem()
        {
        }

        public string Codice
        {
            get
            {
                return _codice;
            }
            set
            {
                _codice = value;
            }
        }

        public string Divisa
        {
            get
            {
                return _divisa;
            }
            set
            {
                _divisa = value;
            }
        }

        public string Paese
        {
            get
            {
                return _paese;
            }
            set
            {
                _paese = value;
            }
        }

        public string Descrizione
        {
            get
            {
                return _descrizione;
            }
            set
            {
                _descrizione = value;
            }
        }

        /// <summary>
        /// StockExchangeList leaves this at 1 for every exchange except the London entry, where it
        /// sets 100.
        /// </summary>
        public int Divisore
        {
            get
            {
                return _divisore;
            }
            set
            {
                _divisore = value;
            }
        }
    }
}
