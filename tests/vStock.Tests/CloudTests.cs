/*
 * Calls ParseService directly against the Parse class data seeded by TestData.Init, and checks
 * what the settings read and the price window return. Settings are read under a chosen app
 * culture, which is swapped in and restored around each call, because the news sources depend on
 * the language. One test adds broken PS_Settings rows and removes them in a finally block, so
 * later tests see the seeded data again.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Parse;
using Plugin.Settings;
using vStock.Common;
using vStock.Common.Entities;
using vStock.Droid.Services;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The cloud reads through ParseService: the settings' sections and the prices' window, from the class files under VSTOCK_DATA/parse.</summary>
    public class CloudTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the seed data is set up again before every
        /// test.
        /// </summary>
        public CloudTests() => TestData.Init();

        // The news sources are read for the app's language.
        static Task<Settings> LetturaSettingsInItaliano() => LetturaSettingsIn("it-IT");

        static async Task<Settings> LetturaSettingsIn(string lingua)
        {
            var saved = Global.CurrentCulture;
            Global.CurrentCulture = new CultureInfo(lingua);
            // The culture is restored in finally even when the read throws, and
            // SettingsSectionErrors relies on this.
            try { return await new ParseService().LetturaSettings(); }
            finally { Global.CurrentCulture = saved; }
        }

        [Fact]
        public async Task LetturaSettingsFillsTheSeededSections()
        {
            var s = await LetturaSettingsInItaliano();
            Assert.Equal(new[] { "teleborsa1", "teleborsa2" }, s.FontiNewsList.Select(f => f.Key));   // the disabled one is left out
            Assert.Contains("teleborsa2", CrossSettings.Current.GetValueOrDefault("fontinewslist", ""));
            var migliori = s.MiglioriPeggioriList.Single(m => m.Type == "migliori" && m.Culture == "it");
            Assert.Equal("https://finance.yahoo.com/gainers", migliori.Link);
            Assert.Equal("\"rows\":", migliori.StartQuote_Tag);
            Assert.Equal(4, s.MiglioriPeggioriList.Count);
            Assert.Equal("101-004-0000000-001", s.OtherOptions.Oanda_UserId);
            Assert.Equal(2, s.AdvertisingList.Count);
            Assert.Equal("onesignal", s.PushNotificationSettingsList.Service);
            Assert.True(s.PortfolioList.Single().IsEnabled);
        }

        [Fact]
        public async Task ALanguageWithNoNewsSourcesReadsTheOtherSections()
        {
            var s = await LetturaSettingsIn("de-DE");
            Assert.Empty(s.FontiNewsList);
            Assert.Equal("onesignal", s.PushNotificationSettingsList.Service);
        }

        [Fact]
        public async Task SettingsSectionErrors()
        {
            var empty = new ParseObject("PS_Settings");
            empty["key"] = "portfolio";                     // no data: the section's default
            await empty.SaveAsync();
            var bad = new ParseObject("PS_Settings");
            bad["key"] = "otheroptions";
            bad["data"] = "{oanda";
            await bad.SaveAsync();
            try
            {
                // A single malformed data field makes the whole read fail rather than fall back to
                // that section's default.
                await Assert.ThrowsAnyAsync<JsonReaderException>(LetturaSettingsInItaliano);
                await bad.DeleteAsync();
                // With the malformed row deleted, a portfolio row with no data yields the
                // section's default, which is disabled, unlike the seeded portfolio.
                Assert.False((await LetturaSettingsInItaliano()).PortfolioList.Single().IsEnabled);
            }
            finally
            {
                await empty.DeleteAsync();
                await bad.DeleteAsync();
            }
        }

        [Fact]
        public async Task ElencoPrezziGivesTheWindowNewestFirstWithDeltas()
        {
            var l = await new ParseService().ElencoPrezzi("ENI.MI", new DateTime(2026, 12, 11), 7);
            Assert.Equal(6, l.Count);                        // Fri 4 Dec to Fri 11 Dec
            Assert.Equal(new DateTime(2026, 12, 11), l[0].Data);
            // Rows run newest first, and each row's Delta2 equals the next older row's Delta1,
            // because both are the percent change between those two days.
            Assert.True(l.Zip(l.Skip(1)).All(p => p.First.Data > p.Second.Data && p.First.Delta2 == p.Second.Delta1));
            // Delta2 is the change from the previous row's price, checked to six decimals: prices
            // of 10 and then 10.5 give 5.
            Assert.Equal((double)(l[0].Prezzo / l[1].Prezzo - 1) * 100, (double)l[0].Delta2, 6);
            // The newest row has no newer day and the oldest row has no earlier day inside the
            // window, so those two deltas are zero.
            Assert.Equal((0m, 0m), (l[0].Delta1, l[5].Delta2));
            // An unknown symbol yields an empty list, not an error.
            Assert.Empty(await new ParseService().ElencoPrezzi("XXX.MI", new DateTime(2026, 12, 11), 7));
        }
    }
}
