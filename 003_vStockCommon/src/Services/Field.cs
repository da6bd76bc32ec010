/*
 * Lists the quote fields that can be requested when reading stock quotes, one member per field. No
 * member has an explicit value, so each member's integer is its position in the list.
 */
namespace vStock.Common.Services
{
    /// <summary>
    /// Tups per lettura di quote
    /// </summary>
    public enum Field
    {
        /// <summary>
        /// Ask is first, so its value is 0, and each following member is one higher: Bid is 4 and
        /// Currency is 7.
        /// </summary>
        Ask,
        AskSize,
        AverageDailyVolume10Day,
        AverageDailyVolume3Month,
        Bid,
        BidSize,
        BookValue,
        Currency,
        DividendDate,
        EarningsTimestamp,
        EarningsTimestampEnd,
        EarningsTimestampStart,
        EpsForward,
        EpsTrailingTwelveMonths,
        Exchange,
        ExchangeDataDelayedBy,
        ExchangeTimezoneName,
        ExchangeTimezoneShortName,
        FiftyDayAverage,
        FiftyDayAverageChange,
        FiftyDayAverageChangePercent,
        FiftyTwoWeekHigh,
        FiftyTwoWeekHighChange,
        FiftyTwoWeekHighChangePercent,
        FiftyTwoWeekLow,
        FiftyTwoWeekLowChange,
        FiftyTwoWeekLowChangePercent,
        FinancialCurrency,
        ForwardPE,
        FullExchangeName,
        GmtOffSetMilliseconds,
        Language,
        LongName,
        Market,
        MarketCap,
        MarketState,
        MessageBoardId,
        PriceHint,
        PriceToBook,
        QuoteSourceName,
        QuoteType,
        RegularMarketChange,
        RegularMarketChangePercent,
        RegularMarketDayHigh,
        RegularMarketDayLow,
        RegularMarketOpen,
        RegularMarketPreviousClose,
        RegularMarketPrice,
        RegularMarketTime,
        RegularMarketVolume,
        /// <summary>
        /// The PostMarket members come after the RegularMarket ones, so the list is not
        /// alphabetical. Inserting or moving a member anywhere shifts the value of every member
        /// after it, which matters wherever a Field is stored or cast as a number.
        /// </summary>
        PostMarketChange,
        PostMarketChangePercent,
        PostMarketPrice,
        PostMarketTime,
        SharesOutstanding,
        ShortName,
        SourceInterval,
        Symbol,
        Tradeable,
        TrailingAnnualDividendRate,
        TrailingAnnualDividendYield,
        TrailingPE,
        TwoHundredDayAverage,
        TwoHundredDayAverageChange,
        /// <summary>
        /// This is the last member, with value 64, so the enum has 65 members.
        /// </summary>
        TwoHundredDayAverageChangePercent
    }
}
