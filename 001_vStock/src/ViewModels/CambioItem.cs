namespace vStock.ViewModels.Base
{
    /// <summary>A row of the currencies page: the pair from the reference currency, its rate and whether it is a favourite.</summary>
    public class CambioItem
    {
        public string Codice { get; set; }
        public string DivisaDa { get; set; }
        public string DivisaA { get; set; }
        public string Descrizione { get; set; }
        public decimal? Valore { get; set; }
        public bool Preferito { get; set; }

        public bool NonPreferito
        {
            get { return !Preferito; }
        }

        public string Cambio
        {
            get { return DivisaDa + "/" + DivisaA; }
        }
    }
}
