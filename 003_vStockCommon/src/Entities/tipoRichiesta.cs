namespace vStock.Common.Entities
{
    /// <summary>
    /// Tipo di servizio da utilizzare
    /// </summary>
    public enum tipoRichiesta
    {
        /// <summary>
        /// Nessun tipo di servio. INVALIDO.
        /// </summary>
        none,
        /// <summary>
        /// Lettura degli indici
        /// </summary>
        indici,
        /// <summary>
        /// Lettura/scrittura dei titoli inseriti nel watch
        /// </summary>
        titoloWatch,
        /// <summary>
        /// Lettura/scrittura dei titoli inseriti in portafoglio
        /// </summary>
        titoloPortafoglio,
        /// <summary>
        /// Lettura/scrittura dei titoli virtuali
        /// </summary>
        titoloVirtuale,
        /// <summary>
        /// Lettura valori “Giornalieri”
        /// </summary>
        dettTitoli_ValGiornalieri,
        /// <summary>
        /// Lettura valori “Storico”
        /// </summary>
        dettTitoli_Storico,
        /// <summary>
        /// Lettura valori “Notizie”
        /// </summary>
        dettTitoli_Notizie,
        /// <summary>
        /// Lettura valori “Alert”
        /// </summary>
        dettTitoli_Alert,
        /// <summary>
        /// Lettura valori “Riepilogo”
        /// </summary>
        dettTitoli_Riepilogo,
        /// <summary>
        /// Lettura valore storico di un titolo
        /// </summary>
        graficostorico,
        /// <summary>
        /// Lettura valore intraday di un titolo
        /// </summary>
        graficointraday,
        /// <summary>
        /// Lettura dati cambi valuta
        /// </summary>
        cambi,
        /// <summary>
        /// Lettura storico cambio tra due valute
        /// </summary>
        storicoCambi,
        /// <summary>
        /// Lettura grafinco 1 day/spread per i titoli in portafoglio
        /// </summary>
        storico1Day,
        /// <summary>
        /// Elenco dei titoli e descrizione per attività di ricerca
        /// </summary>
        elencoTitoli
    }
}
