/*
 * FontiNewsList adds nothing to List<FonteNewsEnt>, so all List operations apply; each
 * FonteNewsEnt is one source with its feed Url, language and two flags.
 */
namespace vStock.Common.Entities
{
    /// <summary>
    /// The RSS sources of the news page.
    /// </summary>
    public class FontiNewsList : System.Collections.Generic.List<FonteNewsEnt>
    {
    }

    public class FonteNewsEnt
    {
        public string Key { get; set; }
        public string Url { get; set; }
        public string Descrizione { get; set; }
        public string Language { get; set; }
        public bool IsEnabled { get; set; }
        public bool Selezionato { get; set; }
    }
}
