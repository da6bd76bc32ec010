/*
 * Holds one backup's owner, id and time together with each saved list and the settings; all
 * members are plain settable properties, so every list stays null until set.
 */
using System;
using System.Collections.Generic;

namespace vStock.Common.Entities
{
    /// <summary>
    /// A cloud backup: every list of the app and its settings.
    /// </summary>
    public class BackupEnt
    {
        public string UserId { get; set; }
        public string Guid { get; set; }
        public DateTime Data { get; set; }
        public IList<StockEnt> MercatiAllList { get; set; }
        public IList<StockEnt> TitoliWatchList { get; set; }
        public IList<StockEnt> TitoliPortafoglioList { get; set; }
        public IList<StockEnt> TitoliPVList { get; set; }
        public IList<PortafoglioVirtuale> PortafogliVirtualiList { get; set; }
        public IList<PushItem> TitoliPushList { get; set; }
        public ImpostazioniApp ImpostazioniApp { get; set; }
        /// <summary>
        /// A list of lists, where each inner list holds DayStockEnt rows.
        /// </summary>
        public IList<IList<DayStockEnt>> TitoliDayStockList { get; set; }
    }
}
