namespace vStock.Common.Entities
{
    /// <summary>
    /// Tipo di operazione da eseguire
    /// </summary>
    public enum TipoAzioneEnum
    {
        /// <summary>
        /// Members have implicit values starting at 0. Inserting a member in the middle shifts
        /// every later numeric value.
        /// </summary>
        Visualizza,
        Nuovo,
        Modifica,
        Elimina,
    }

    /// <summary>
    /// Tipo di operazione (acquisto, vendita)
    /// </summary>
    public enum TipoOperazioneEnum
    {
        /// <summary>
        /// All is value 0, so a default-initialized field of this type means All.
        /// </summary>
        All,
        Acquisto,
        Vendita
    }

    /// <summary>
    /// indice modalità del sort
    /// </summary>
    /// 
    public enum SortModalitaEnum
    {
        /// <summary>
        /// Ascending is 0 and is therefore the default value.
        /// </summary>
        Ascending,
        Descending

    }

    /// <summary>
    /// indice tipo del sort
    /// </summary>
    /// 
    public enum SortTipoEnum
    {
        /// <summary>
        /// Implicit values follow the order written here. Reordering changes any stored numeric
        /// value.
        /// </summary>
        Codice,
        Descrizione,
        Controvalore,
        PlusMinus
    }

    /// <summary>
    /// indica da quale pagina sono stati chiamati
    /// </summary>
    /// 
    public enum FunzioneAttualeEnum
    {
        /// <summary>
        /// Indici is 0, so an unset field points here and not to None.
        /// </summary>
        Indici,
        TitoliWatch,
        Portafoglio,
        PortafoglioVirtuale,
        Impostazioni,
        MiglioriPeggiori,
        SpreadBtpBund,
        Performance,
        Cambi,
        DettaglioTitolo,
        BackupRestore,
        AggiungiAPortafoglio,
        DettaglioCambi,
        GraficoTitolo,
        ImpostazioniIndici,
        RicercaTitolo,
        DettaglioNotizia,
        GestionePortafoglioVirtuale,
        Notizie,
        About,
        WelcomePage,
        /// <summary>
        /// None is set apart at 9999 so that adding pages above it never collides with it. Pages
        /// above it still number from 0 in written order.
        /// </summary>
        None = 9999,

    }

    /// <summary>
    /// Zona del mercato per il raggruppamento
    /// </summary>
    /// 
    public enum ZonaEnum
    {
        /// <summary>
        /// Values are explicit, so they stay fixed even if members are reordered. None, at 0, is
        /// the default for an unset field.
        /// </summary>
        None = 0,
        Europa = 1,
        America = 2,
        Asia = 3,
        Oceania = 4,
        Africa = 5,
        Altri = 6,
        Vuoto = 7,
    }

    /// <summary>
    /// Implicit values start at 0 with Prezzo.
    /// </summary>
    public enum StockHistoricalEnum
    {
        Prezzo,
        Dividendo,
        Split
    }

    /// <summary>
    /// AssociatoAPortafoglio is 0 and is therefore the default.
    /// </summary>
    public enum TipoAssociazioneEnum
    {
        AssociatoAPortafoglio,
        AssociatoALiquidita
    }

}
