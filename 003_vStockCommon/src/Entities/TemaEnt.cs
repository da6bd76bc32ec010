namespace vStock.Common.Entities
{
    /// <summary>
    /// A colour theme of the app; ResourceName names its resource dictionary.
    /// </summary>
    public class TemaEnt
    {
        public int Progr { get; set; }
        public string Key { get; set; }
        public string Descrizione { get; set; }
        public int OpacityValue { get; set; }
        public bool ShowInList { get; set; }
        public bool ScritteBianche { get; set; }
        public bool IsChecked { get; set; }
        public System.Drawing.Color FirstBackColor { get; set; }
        public System.Drawing.Color SecondBackColor { get; set; }
        public string ResourceName { get; set; }
    }
}
