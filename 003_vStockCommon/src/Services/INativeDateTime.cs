using System;

namespace vStock.Common.Services
{
    /// <summary>
    /// Metodi di conversione delle date da/in OADate
    /// </summary>
    public interface INativeDateTime
    {
        /// <summary>
        /// Converts to OLE Automation date, a day count where the fraction is the time of day.
        /// </summary>
        double ToOaDate(DateTime dateTime);

        /// <summary>
        /// Takes an integer, so the resulting date carries no time-of-day part.
        /// </summary>
        DateTime FromOaDate(Int32 oaDateTime);
    }
}
