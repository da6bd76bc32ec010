/*
 * Holds one row of a stock detail view: a header flag, a label and a text value.
 */
namespace vStock.Common.Entities
{
    public class DettaglioStockEnt
    {
        public bool IsHeader { get; set; }
        public string Descrizione { get; set; }
        public string Valore { get; set; }
         
    }
}
