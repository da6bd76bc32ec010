/*
 * Builds the list of stock-market indices as StockEnt entries grouped by zone. MercatiAzionari is
 * the only public entry point. It replaces the shared _mercatiAzionari list with a new one, then
 * calls the private per-zone loaders in an order chosen from the current culture's language. Each
 * loader appends its entries with Progressivo values counted up from the base number it is given.
 * Oceania and the remaining markets are always appended last, so each zone fills its own
 * thousand-block of Progressivo numbers, and which block a zone gets depends on the language.
 */
using System;
using System.Collections.Generic;
using vStock.Common.Entities;
using CommonResource = vStockCommon.Resx;

namespace vStock.Common.Entities
{
    public class Mercati
    {
        /// <summary>
        /// Shared by every loader; it is only usable after MercatiAzionari has assigned a new list,
        /// because the loaders only call Add on it.
        /// </summary>
        private List<StockEnt> _mercatiAzionari;

        /// <summary>
        /// Appends the European indices with Progressivo from the given base up to base + 19, in
        /// the order written. Called before MercatiAzionari has created the list, Add would throw a
        /// NullReferenceException.
        /// </summary>
        void CaricaMercatiEuropa(int progressivo)
        {
            // Descrizione is read from the localized AppResources entry, so the display text
            // follows the UI culture while Codice and CodiceMkt stay fixed. This is one of four
            // European entries created with IsEnabled true.
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "FTSE-MIB", Codice = "ftsemib.mi", Descrizione = CommonResource.AppResources.mkt_1, IsEnabled = true, Zona = ZonaEnum.Europa, Progressivo = progressivo, Tipo = "I", Divisa = "EUR", Immagine = @"\Images\Flags\Italy_flag.png", DescrizioneMkt = "it:ftsemib" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "ALL-SHARE", Codice = "itlms.mi", Descrizione = CommonResource.AppResources.mkt_2, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 1, Tipo = "I", Divisa = "EUR", Immagine = @"\Images\Flags\Italy_flag.png", DescrizioneMkt = "it:itlms" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "ITMC-MI", Codice = "itmc.mi", Descrizione = CommonResource.AppResources.mkt_18, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 2, Tipo = "I", Divisa = "EUR", Immagine = @"\Images\Flags\Italy_flag.png", DescrizioneMkt = "it:itmc" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "FTSE 100", Codice = "^ftse", Descrizione = CommonResource.AppResources.mkt_15, IsEnabled = true, Zona = ZonaEnum.Europa, Progressivo = progressivo + 3, Tipo = "I", Divisa = "GBP", Immagine = @"\Images\Flags\Uk_flag.png", DescrizioneMkt = "uk:ftse" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "FTSE All-Share", Codice = "^ftas", Descrizione = CommonResource.AppResources.mkt_16, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 4, Tipo = "I", Divisa = "GBP", Immagine = @"\Images\Flags\Uk_flag.png", DescrizioneMkt = "uk:ftas" });
            // DescrizioneMkt is an explicit empty string here, whereas entries such as SBF120
            // leave it unassigned and keep whatever default StockEnt gives it.
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "FTSE MID 250", Codice = "^ftmc", Descrizione = CommonResource.AppResources.mkt_17, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 5, Tipo = "I", Divisa = "GBP", Immagine = @"\Images\Flags\Uk_flag.png", DescrizioneMkt = "" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "CAC 40", Codice = "^FCHI", Descrizione = CommonResource.AppResources.mkt_7, IsEnabled = true, Zona = ZonaEnum.Europa, Progressivo = progressivo + 6, Tipo = "I", Divisa = "EUR", DescrizioneMkt="fr:fchi" , Immagine = @"\Images\Flags\France_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "SBF250", Codice = "^SBF250", Descrizione = CommonResource.AppResources.mkt_33, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 7, Tipo = "I", Divisa = "EUR", DescrizioneMkt = "fr:sbf250" , Immagine = @"\Images\Flags\France_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "SBF120", Codice = "^SBF120", Descrizione = CommonResource.AppResources.mkt_34, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 8, Tipo = "I", Divisa = "EUR" , Immagine = @"\Images\Flags\France_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "DAX", Codice = "^gdaxi", Descrizione = CommonResource.AppResources.mkt_5, IsEnabled = true, Zona = ZonaEnum.Europa, Progressivo = progressivo + 9, Tipo = "I", Divisa = "EUR", DescrizioneMkt ="de:gdaxi" , Immagine = @"\Images\Flags\Germany_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "MDAXI", Codice = "^MDAXI", Descrizione = CommonResource.AppResources.mkt_31, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 10, Tipo = "I", Divisa = "EUR", DescrizioneMkt = "de:mdaxi" , Immagine = @"\Images\Flags\Germany_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "SDAX", Codice = "^SDAXI", Descrizione = CommonResource.AppResources.mkt_32, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 11, Tipo = "I", Divisa = "EUR", DescrizioneMkt = "de:sdaxi" , Immagine = @"\Images\Flags\Germany_flag.png" });
            // From here to the end of this block, no entry sets DescrizioneMkt; only the code,
            // description resource, currency, offset and flag image vary.
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "AEX - Amsterdam", Codice = "^AEX", Descrizione = CommonResource.AppResources.mkt_27, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 12, Tipo = "I", Divisa = "EUR", Immagine = @"\Images\Flags\Netherlands_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "EURONEXT BEL-20", Codice = "^BFX", Descrizione = CommonResource.AppResources.mkt_21, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 13, Tipo = "I", Divisa = "EUR" , Immagine = @"\Images\Flags\Belgium_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "ESTX50 EURP", Codice = "^STOXX50E", Descrizione = CommonResource.AppResources.mkt_6, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 14, Tipo = "I", Divisa = "EUR", Immagine = @"\Images\Flags\Euro_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "IBEX 35", Codice = "^IBEX", Descrizione = CommonResource.AppResources.mkt_8, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 15, Tipo = "I", Divisa = "EUR", Immagine = @"\Images\Flags\Spain_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "RTSI INDEX", Codice = "RTS.RS", Descrizione = CommonResource.AppResources.mkt_9, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 16, Tipo = "I", Divisa = "RUR", Immagine = @"\Images\Flags\Russia_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "ATHEN INDEX ", Codice = "GD.AT", Descrizione = CommonResource.AppResources.mkt_10, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 17, Tipo = "I", Divisa = "EUR" , Immagine = @"\Images\Flags\Greece_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "Swiss Market ", Codice = "^SSMI", Descrizione = CommonResource.AppResources.mkt_20, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 18, Tipo = "I", Divisa = "CHF" , Immagine = @"\Images\Flags\Svizzera_flag.png" });
            // This is the last European entry. With the Italian base 1001 it gets 1020, with the
            // default base 2001 it gets 2020 and with the zh/ja base 3001 it gets 3020, so the
            // block never reaches the next thousand.
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "OMX Stockholm", Codice = "^OMXSPI", Descrizione = CommonResource.AppResources.mkt_22, IsEnabled = false, Zona = ZonaEnum.Europa, Progressivo = progressivo + 19, Tipo = "I", Divisa = "SEK", Immagine = @"\Images\Flags\Sweden_flag.png" });
        }

        /// <summary>
        /// Appends the American indices at base to base + 9; only Dow Jones and Nasdaq are created
        /// with IsEnabled true.
        /// </summary>
        void CaricaMercatiAmerica(int progressivo)
        {
            // The first American entry takes the base itself: 2001 for Italian or zh/ja cultures,
            // 1001 otherwise.
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "Dow Jones", Codice = "^DJI", Descrizione = CommonResource.AppResources.mkt_23, IsEnabled = true, Zona = ZonaEnum.America, Progressivo = progressivo, Tipo = "I", Divisa = "USD" , Immagine = @"\Images\Flags\Usa_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "Nasdaq", Codice = "^ixic", Descrizione = CommonResource.AppResources.mkt_3, IsEnabled = true, Zona = ZonaEnum.America, Progressivo = progressivo + 1, Tipo = "I", Divisa = "USD", DescrizioneMkt = "us:o" , Immagine = @"\Images\Flags\Usa_flag.png" });
            // S&P 500 uses an empty DescrizioneMkt, unlike Nasdaq above, which carries a market
            // code.
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "S&P 500", Codice = "^GSPC", Descrizione = CommonResource.AppResources.mkt_11, IsEnabled = false, Zona = ZonaEnum.America, Progressivo = progressivo + 2, Tipo = "I", Divisa = "USD", DescrizioneMkt = "" , Immagine = @"\Images\Flags\Usa_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "NYSE comp", Codice = "^NYA", Descrizione = CommonResource.AppResources.mkt_19, IsEnabled = false, Zona = ZonaEnum.America, Progressivo = progressivo + 3, Tipo = "I", Divisa = "USD" ,DescrizioneMkt="us:nq", Immagine = @"\Images\Flags\Usa_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "NASDAQ-100", Codice = "^NDX", Descrizione = CommonResource.AppResources.mkt_30, IsEnabled = false, Zona = ZonaEnum.America, Progressivo = progressivo + 4, Tipo = "I", Divisa = "USD" , Immagine = @"\Images\Flags\Usa_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "Merval", Codice = "^MERV", Descrizione = CommonResource.AppResources.mkt_14, IsEnabled = false, Zona = ZonaEnum.America, Progressivo = progressivo + 5, Tipo = "I", Divisa = "ARS" , Immagine = @"\Images\Flags\Argentina_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "Bovespa", Codice = "^BVSP", Descrizione = CommonResource.AppResources.mkt_28, IsEnabled = false, Zona = ZonaEnum.America, Progressivo = progressivo + 6, Tipo = "I", Divisa = "BRL", Immagine = @"\Images\Flags\Brazil_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "IBRX 50", Codice = "^IBX50", Descrizione = CommonResource.AppResources.mkt_29, IsEnabled = false, Zona = ZonaEnum.America, Progressivo = progressivo + 7, Tipo = "I", Divisa = "BRL" , Immagine = @"\Images\Flags\Brazil_flag.png" });
            // Initializer order does not matter. Codice is listed before CodiceMkt here, but each
            // property is assigned just as in the other entries.
            _mercatiAzionari.Add(new StockEnt { Codice = "^MXX", CodiceMkt = "IPC", Descrizione = CommonResource.AppResources.mkt_37, IsEnabled = false, Zona = ZonaEnum.America, Progressivo = progressivo + 8, Tipo = "I", Divisa = "MXN" , Immagine = @"\Images\Flags\Mexico_flag.png" });
            _mercatiAzionari.Add(new StockEnt { Codice = "^GSPTSE", CodiceMkt = "S&P TSX Composite", Descrizione = CommonResource.AppResources.mkt_38, IsEnabled = false, Zona = ZonaEnum.America, Progressivo = progressivo + 9, Tipo = "I", Divisa = "CAD" , Immagine = @"\Images\Flags\Canada_flag.png" });
        }

        /// <summary>
        /// Appends the Asian indices at base to base + 6, with Hang Seng as the only entry created
        /// enabled. Under zh or ja this block is numbered from 1001, otherwise from 3001.
        /// </summary>
        void CaricaMercatiAsia(int progressivo)
        {
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "BSE SENSEX", Codice = "^BSESN", Descrizione = CommonResource.AppResources.mkt_26, IsEnabled = false, Zona = ZonaEnum.Asia, Progressivo = progressivo, Tipo = "I", Divisa = "INR", Immagine = @"\Images\Flags\India_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "Hang Seng", Codice = "^HSI", Descrizione = CommonResource.AppResources.mkt_13, IsEnabled = true, Zona = ZonaEnum.Asia, Progressivo = progressivo + 1, Tipo = "I", Divisa = "CNY" , Immagine = @"\Images\Flags\China_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "Shanghai", Codice = "000001.SS", Descrizione = CommonResource.AppResources.mkt_12, IsEnabled = false, Zona = ZonaEnum.Asia, Progressivo = progressivo + 2, Tipo = "I", Divisa = "CNY" , Immagine = @"\Images\Flags\China_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "Shanghai 100", Codice = "CES100.HK", Descrizione = CommonResource.AppResources.mkt_40, IsEnabled = false, Zona = ZonaEnum.Asia, Progressivo = progressivo + 3, Tipo = "I", Divisa = "CNY" , Immagine = @"\Images\Flags\China_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "Shenzhen 100", Codice = "399004.SZ", Descrizione = CommonResource.AppResources.mkt_41, IsEnabled = false, Zona = ZonaEnum.Asia, Progressivo = progressivo + 4, Tipo = "I", Divisa = "CNY" , Immagine = @"\Images\Flags\China_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "Nikkei 225", Codice = "^N225", Descrizione = CommonResource.AppResources.mkt_4, IsEnabled = false, Zona = ZonaEnum.Asia, Progressivo = progressivo + 5, Tipo = "I", Divisa = "JPY" , Immagine = @"\Images\Flags\Japan_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "Jakarta Composite", Codice = "^JKSE", Descrizione = CommonResource.AppResources.mkt_24, IsEnabled = false, Zona = ZonaEnum.Asia, Progressivo = progressivo + 6, Tipo = "I", Divisa = "IDR", Immagine = @"\Images\Flags\Indonesia_flag.png" });
        }

        /// <summary>
        /// Appends the two Oceania indices at base and base + 1, which are 4001 and 4002 for every
        /// culture.
        /// </summary>
        void CaricaMercatiOceania(int progressivo)
        {
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "S&P/ASX 100", Codice = "^ATOI", Descrizione = CommonResource.AppResources.mkt_35, IsEnabled = false, Zona = ZonaEnum.Oceania, Progressivo = progressivo, Tipo = "I", Divisa = "AUD" , Immagine = @"\Images\Flags\Australia_flag.png" });
            _mercatiAzionari.Add(new StockEnt { CodiceMkt = "NZSE 50", Codice = "^NZ50", Descrizione = CommonResource.AppResources.mkt_25, IsEnabled = false, Zona = ZonaEnum.Oceania, Progressivo = progressivo + 1, Tipo = "I", Divisa = "NZD" , Immagine = @"\Images\Flags\New_Zealand_flag.png" });
        }

        /// <summary>
        /// Starts at offset 5 rather than 0. From MercatiAzionari's base 5001 the two entries get
        /// 5006 and 5007, so no entry gets 5001 to 5005.
        /// </summary>
        void CaricaMercatiAltri(int progressivo)
        {
            _mercatiAzionari.Add(new StockEnt { Codice = "^TA100", CodiceMkt = "TA100.TA", Descrizione = CommonResource.AppResources.mkt_36, IsEnabled = false, Zona = ZonaEnum.Altri, Progressivo = progressivo+5, Tipo = "I", Divisa = "ILS" , Immagine = @"\Images\Flags\Israel_flag.png" });
            _mercatiAzionari.Add(new StockEnt { Codice = "XU100.IS", CodiceMkt="BIST 100", Descrizione = CommonResource.AppResources.mkt_39, IsEnabled = false, Zona = ZonaEnum.Altri, Progressivo = progressivo+6, Tipo = "I", Divisa = "TRY" , Immagine = @"\Images\Flags\Turchia_flag.png" });
        }

        /// <summary>
        /// Returns a newly built list on each call. The entries' order follows the loader calls
        /// below and, within a loader, the order written, so the list is in ascending Progressivo
        /// in every branch.
        /// </summary>
        public List<StockEnt> MercatiAzionari()
        {
            // This is recreated before any loader runs. The loaders only append, so reusing the
            // previous list would duplicate every entry on a second call.
            _mercatiAzionari = new List<StockEnt>();
            // Matches on the lower-cased two-letter ISO language of the current culture, so the
            // region does not matter: it-IT and it-CH both take the Italian branch. A language
            // that matches no case falls to default.
            switch (System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower())
            {
                // For Italian, Europe is added first and numbered from 1001, then America from
                // 2001 and Asia from 3001.
                case "it":
                    this.CaricaMercatiEuropa(1001);
                    this.CaricaMercatiAmerica(2001);
                    this.CaricaMercatiAsia(3001);
                    break;
                // For Chinese and Japanese, Asia moves to the front at 1001 and Europe to the back
                // at 3001, while America stays at 2001.
                case "zh":
                case "ja":
                    this.CaricaMercatiAsia(1001);
                    this.CaricaMercatiAmerica(2001);
                    this.CaricaMercatiEuropa(3001);
                    break;
                // For every other language, America comes first from 1001, followed by Europe from
                // 2001 and Asia from 3001.
                default:
                    this.CaricaMercatiAmerica(1001);
                    this.CaricaMercatiEuropa(2001);
                    this.CaricaMercatiAsia(3001);
                    break;
            }
            // Oceania and the other markets sit outside the switch, so their numbering is the same
            // for every language.
            CaricaMercatiOceania(4001);
            CaricaMercatiAltri(5001);

            // The caller receives the instance the field now holds; a later call assigns a new
            // list to the field and leaves this one unchanged.
            return _mercatiAzionari;
        }

    }
}
