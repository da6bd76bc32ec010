// Stand-in for every outside HTTP service the app calls: one ASP.NET Core app on 127.0.0.1 that
// serves https://HOST/PATH?Q at /HOST/PATH?Q (the app maps its URLs there when VSTOCK_SERVER is
// set), computing each answer from data/ (FinanceData). Each host family maps its routes in its
// own file: YahooPages, YahooApi, Oanda, SpreadPage, Auth, NewsFeeds; a new family adds a Map call in Build.
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace FinanceServer
{
    public static class Server
    {
        static WebApplication running;

        /// <summary>The base URL of the server started by Start, or null.</summary>
        public static string BaseUrl { get; private set; }

        /// <summary>
        /// Starts the server in-process on a free loopback port, once, and returns its base URL
        /// (e.g. http://127.0.0.1:40123), the value for VSTOCK_SERVER.
        /// </summary>
        public static string Start()
        {
            lock (typeof(Server))
            {
                if (BaseUrl == null)
                {
                    running = Build(Array.Empty<string>());
                    running.Urls.Add("http://127.0.0.1:0");
                    running.StartAsync().GetAwaiter().GetResult();
                    BaseUrl = running.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
                }
                return BaseUrl;
            }
        }

        public static WebApplication Build(string[] args)
        {
            FinanceData.Current ??= FinanceData.Load(Path.Combine(AppContext.BaseDirectory, "data"));
            var builder = WebApplication.CreateSlimBuilder(args);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            YahooPages.Map(app);
            YahooApi.Map(app);
            Oanda.Map(app);
            SpreadPage.Map(app);
            Auth.Map(app);
            NewsFeeds.Map(app);
            return app;
        }

        /// <summary>`dotnet run`: serves on http://127.0.0.1:5117 unless --urls says otherwise.</summary>
        public static void Main(string[] args)
        {
            var app = Build(args);
            if (string.IsNullOrEmpty(app.Configuration["urls"]))
                app.Urls.Add("http://127.0.0.1:5117");
            app.Run();
        }

        internal static string N(decimal v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture);

        internal static string Q(string s) => System.Text.Json.JsonSerializer.Serialize(s);
    }
}
