// Stand-in for the OANDA v20 REST API (api-fxpractice.oanda.com): /v3/accounts/ID/pricing?instruments=A_B,C_D
// and /v3/accounts/ID/instruments/A_B/candles (price=M, granularity=D, from/to or end/count). Rates
// come from the data's "rates", or across the two currencies' USD rates for the other pairs of its
// "catalogue"; a pair OANDA does not quote (e.g. the inverted USD_EUR) is an HTTP 400, as on OANDA;
// no bearer token is 401.
using System.Globalization;
using System.Text.Json.Nodes;
using static FinanceServer.Server;

namespace FinanceServer
{
    public static class Oanda
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/{host}/v3/accounts/{account}/pricing", (HttpRequest req, string instruments) => Authorized(req, () =>
            {
                var rates = instruments.Split(',').Select(FinanceData.Current.Rate).ToList();
                if (rates.Contains(null))
                    return null;
                var time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                return new JsonObject
                {
                    ["time"] = time,
                    ["prices"] = new JsonArray(rates.Select(r => (JsonNode)new JsonObject
                    {
                        // The bid is the last daily close and the ask 0.05% above it, rather than
                        // a live price.
                        ["type"] = "PRICE", ["time"] = time,
                        ["bids"] = new JsonArray(new JsonObject { ["price"] = F(r, r.Last.Close), ["liquidity"] = 1000000 }),
                        ["asks"] = new JsonArray(new JsonObject { ["price"] = F(r, r.Ask), ["liquidity"] = 1000000 }),
                        ["status"] = "tradeable", ["tradeable"] = true, ["instrument"] = r.Symbol,
                    }).ToArray()),
                };
            }));
            app.MapGet("/{host}/v3/accounts/{account}/instruments/{instrument}/candles",
                (HttpRequest req, string instrument, string granularity, string from, string to, string end, int? count) => Authorized(req, () =>
            {
                var r = FinanceData.Current.Rate(instrument);
                // Only daily candles are served. Any other granularity, OANDA's default S5
                // included, gives the 400 where OANDA would return candles.
                if (r == null || (granularity ?? "S5") != "D")
                    return null;
                var bars = r.Bars.AsEnumerable();
                if (from != null)
                    bars = bars.Where(b => b.Date >= Utc(from) && (to == null || b.Date <= Utc(to)));
                else
                    bars = bars.Where(b => end == null || b.Date <= Utc(end)).TakeLast(count ?? 500);
                return new JsonObject
                {
                    ["instrument"] = r.Symbol, ["granularity"] = "D",
                    ["candles"] = new JsonArray(bars.Select(b => (JsonNode)new JsonObject
                    {
                        ["complete"] = b != r.Last, ["volume"] = b.Volume, ["time"] = b.Date.ToString("yyyy-MM-ddT00:00:00Z"),
                        ["mid"] = new JsonObject { ["o"] = F(r, b.Open), ["h"] = F(r, b.High), ["l"] = F(r, b.Low), ["c"] = F(r, b.Close) },
                    }).ToArray()),
                };
            }));
        }

        static IResult Authorized(HttpRequest req, Func<JsonObject> answer)
        {
            // Any token after "Bearer " is accepted here and the account id is never looked at,
            // whereas OANDA answers an unknown token with 401.
            if (!req.Headers.Authorization.ToString().StartsWith("Bearer "))
                return Results.Json(new { errorMessage = "Insufficient authorization to perform request." }, statusCode: 401);
            var json = answer();
            return json == null ? Results.Json(new { errorMessage = "Invalid value specified for 'instruments'" }, statusCode: 400)
                : Results.Text(json.ToJsonString(), "application/json");
        }

        static DateTime Utc(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        static string F(Instrument r, decimal v) => v.ToString("F" + r.Decimals, CultureInfo.InvariantCulture);
    }
}
