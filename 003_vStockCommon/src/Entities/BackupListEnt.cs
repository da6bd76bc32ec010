using System;

namespace vStock.Common.Entities
{
    /// <summary>
    /// The summary row of a cloud backup: when it was made and how many items each list holds.
    /// </summary>
    public class BackupListEnt
    {
        public string Guid { get; set; }
        public string UserId { get; set; }
        public DateTime Data { get; set; }
        public int NumMercatiAll { get; set; }
        public int NumTitoliWatch { get; set; }
        public int NumTitoliPortafoglio { get; set; }
        public int NumTitoliPV { get; set; }
        public int NumTitoliPush { get; set; }
    }
}
