/*
 * Shared fixture of the "server" collection, built once for all its test classes. It sets the data
 * folder, starts the server, puts its URL in VSTOCK_SERVER, and fills Global with the page
 * layouts, culture, currency list and app settings the services read; test classes reach the
 * server's data through Data.
 */
using System;
using System.Globalization;
using System.IO;
using FinanceServer;
using vStock.Common;
using vStock.Common.Entities;
using Xunit;

namespace vStock.Tests
{
    /// <summary>
    /// Starts the stand-in server once, sends the app's URLs to it (VSTOCK_SERVER), keeps its data
    /// in a temp folder (VSTOCK_DATA) and gives Global the settings the services read.
    /// </summary>
    public class ServerFixture
    {
        /// <summary>
        /// The same object the tests read through FinanceData.Current.
        /// </summary>
        public FinanceData Data => FinanceData.Current;

        public ServerFixture()
        {
            // The folder is set before the server starts or anything reads VSTOCK_DATA.
            TestData.Init();
            Environment.SetEnvironmentVariable("VSTOCK_SERVER", Server.Start());
            var html = new YahooHtmlData();
            // One layout per Yahoo page kind, loaded from YahooHtmlData, for the services' page
            // readers.
            Global.GlobalSettings = new Settings
            {
                YahooHtmlPriceData = html.LoadYahooHtmlData(null, "price", false),
                YahooHtmlSummaryData = html.LoadYahooHtmlData(null, "summary", false),
                YahooHtmlStatisticsData = html.LoadYahooHtmlData(null, "statistics", false),
                YahooHtmlFinancialData = html.LoadYahooHtmlData(null, "financial", false),
                YahooHtmlCalendarData = html.LoadYahooHtmlData(null, "calendar", false),
                YahooHtmlHistoricalPriceData = html.LoadYahooHtmlData(null, "historicalprice", false),
                OtherOptions = new OtherOptions { Oanda_UserId = "101-004-0000000-001", Oanda_AuthId = "test-token" },
            };
            // en-US fixes the number format the services parse and the tests compare against.
            Global.CurrentCulture = new CultureInfo("en-US");
            Global.DiviseListEnt = new DiviseEnt("EUR");
            Global.ImpostazioniApp = new ImpostazioniApp();
        }
    }

    /// <summary>
    /// Classes marked [Collection("server")] get this one fixture instance through their
    /// constructor.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
