/*
 * A price Valore for the code Codice at the time Data.
 */
using System;

namespace vStock.Common.Entities
{
    public class PrezzoEnt
    {
        public string Codice { get; set; }
        public DateTime Data { get; set; }
        public decimal Valore { get; set; }
    }
}
