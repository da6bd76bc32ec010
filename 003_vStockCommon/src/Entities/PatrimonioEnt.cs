using System;

namespace vStock.Common.Entities
{
    /// <summary>
    /// The portfolio's value and result on a day, as stored in the cloud.
    /// </summary>
    public class PatrimonioEnt
    {
        public string UserId { get; set; }
        public DateTime Data { get; set; }
        public decimal CtvTitoli { get; set; }
        public decimal PlusMinus { get; set; }
        public decimal PercPlusMinus { get; set; }
        public decimal NumeroTitoli { get; set; }
    }
}
