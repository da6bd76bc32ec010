// Stand-in for the BTP-Bund spread page named by the app's settings (the "charts" base_url
// https://www.teleborsa.it/Spread/Spread-Btp-Bund, any host): the latest 10-year spread in basis
// points and its time (none while there is no row), then the yields table, from data/spread.json.
using System.Globalization;
using System.Text;

namespace FinanceServer
{
    public static class SpreadPage
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/{host}/Spread/Spread-Btp-Bund", () =>
            {
                var it = CultureInfo.GetCultureInfo("it-IT");
                var rows = FinanceData.Current.Yields.OrderBy(y => y.Time).ToList();
                var sb = new StringBuilder("<!DOCTYPE html><html><head><title>Spread BTP-Bund</title></head><body><div class=\"spread\"><h1>Spread BTP-Bund 10Y</h1>");
                if (rows.Count > 0)
                    sb.Append("<div class=\"valore\"> ").Append(rows[^1].Spread.ToString("0.00", it)).Append("</div><div class=\"ora\"> ")
                        .Append(rows[^1].Time.ToString("HH:mm")).Append("</div>");
                sb.Append("</div>\n<table><tr><th>Data</th><th>BTP 3A</th><th>Bund 3A</th><th>BTP 10A</th><th>Bund 10A</th><th>Spread</th></tr>\n");
                foreach (var y in rows)
                    sb.Append("<tr><td>").Append(y.Time.ToString("dd/MM/yyyy HH:mm")).Append("</td><td>").AppendJoin("</td><td>",
                        new[] { y.Btp3, y.Bund3, y.Btp10, y.Bund10, y.Spread }.Select(v => v.ToString("0.00", it))).Append("</td></tr>\n");
                return Results.Content(sb.Append("</table></body></html>").ToString(), "text/html; charset=utf-8");
            });
        }
    }
}
