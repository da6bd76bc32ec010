// Stand-in for the BTP-Bund spread page named by the app's settings (link
// https://spread.example/btp-bund, any host): the latest 10-year spread in basis points and its
// time, then the yields table, from data/spread.json.
using System.Globalization;
using System.Text;

namespace FinanceServer
{
    public static class SpreadPage
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/{host}/btp-bund", () =>
            {
                var it = CultureInfo.GetCultureInfo("it-IT");
                var rows = FinanceData.Current.Yields.OrderBy(y => y.Time).ToList();
                var last = rows[^1];
                var sb = new StringBuilder("<!DOCTYPE html><html><head><title>Spread BTP-Bund</title></head><body><div class=\"spread\"><h1>Spread BTP-Bund 10Y</h1>");
                sb.Append("<div class=\"valore\"> ").Append(last.Spread.ToString("0.00", it)).Append("</div><div class=\"ora\"> ")
                    .Append(last.Time.ToString("HH:mm")).Append("</div></div>\n<table><tr><th>Data</th><th>BTP 3A</th><th>Bund 3A</th><th>BTP 10A</th><th>Bund 10A</th><th>Spread</th></tr>\n");
                foreach (var y in rows)
                    sb.Append("<tr><td>").Append(y.Time.ToString("dd/MM/yyyy HH:mm")).Append("</td><td>").AppendJoin("</td><td>",
                        new[] { y.Btp3, y.Bund3, y.Btp10, y.Bund10, y.Spread }.Select(v => v.ToString("0.00", it))).Append("</td></tr>\n");
                return Results.Content(sb.Append("</table></body></html>").ToString(), "text/html; charset=utf-8");
            });
        }
    }
}
