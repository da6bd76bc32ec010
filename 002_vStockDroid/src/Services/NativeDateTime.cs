/*
 * Converts between DateTime and OLE Automation date numbers. FromOaDate takes an int, so results
 * carry no time of day and fall at midnight.
 */
using System;
using vStock.Common.Services;

namespace vStock.Droid.Services
{
    #region INativeDateTime implementation

    public class NativeDateTime : INativeDateTime
    {
        public double ToOaDate(DateTime dateTime)
        {
            return dateTime.ToOADate();
        }

        public DateTime FromOaDate(int oaDateTime)
        {
            return DateTime.FromOADate(oaDateTime);
        }
    }

    #endregion
}
