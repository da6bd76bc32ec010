/*
 * Supplies the fixed refresh-interval choices, each with a key, a localized description from
 * AppResources and a TimeSpan. The entries live in a private inner list rather than in the List
 * base the class derives from, so the instance itself has Count 0 and callers go through GetList
 * and the two lookups. The "none" entry also carries a 30-second interval, so its Interval alone
 * does not set it apart from "30S".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using vStockCommon.Resx;

namespace vStock.Common.Entities
{
    public class RefreshTimeList : List<RefreshTimeEnt>
    {
        IList<RefreshTimeEnt> refreshTimeList;

        public RefreshTimeList()
        {
            //none, 15S, 30S, 1M, 5M, 10M, 30M
            refreshTimeList = new List<RefreshTimeEnt>();
            refreshTimeList.Add(new RefreshTimeEnt { Key = "none", Description = AppResources.mai_refresh, Interval = new TimeSpan(0, 0, 30) });
            refreshTimeList.Add(new RefreshTimeEnt { Key = "15S", Description = AppResources.sec15_refresh, Interval = new TimeSpan(0, 0, 15) });
            refreshTimeList.Add(new RefreshTimeEnt { Key = "30S", Description = AppResources.sec30_refresh, Interval = new TimeSpan(0, 0, 30) });
            refreshTimeList.Add(new RefreshTimeEnt { Key = "1M", Description = AppResources.min1_refresh, Interval = new TimeSpan(0, 1, 0) });
            refreshTimeList.Add(new RefreshTimeEnt { Key = "5M", Description = AppResources.min5_refresh, Interval = new TimeSpan(0, 5, 0) });
            refreshTimeList.Add(new RefreshTimeEnt { Key = "10M", Description = AppResources.min10_refresh, Interval = new TimeSpan(0, 10, 0) });
            refreshTimeList.Add(new RefreshTimeEnt { Key = "30M", Description = AppResources.min30_refresh, Interval = new TimeSpan(0, 30, 0) });
        }

        public IList<RefreshTimeEnt> GetList
        {
            get { return refreshTimeList; }
        }

        /// <summary>
        /// Exact, case-sensitive key match; returns null for an unknown key.
        /// </summary>
        public RefreshTimeEnt GetElementFromKey(string value)
        {
            return GetList.Where(d => d.Key == value).FirstOrDefault();
        }

        /// <summary>
        /// Position in constructor order, or -1 when absent; for example "1M" gives 3 and "none"
        /// gives 0.
        /// </summary>
        public int GetIndexFromCodice(string codice)
        {
            int i = 0;
            foreach (var item in refreshTimeList)
            {
                if (item.Key == codice)
                {
                    return i;
                }
                i++;
            }

            return -1;
        }
    }

    public class RefreshTimeEnt
    {
        public string Key { get; set; }
        public string Description { get; set; }
        public TimeSpan Interval { get; set; }
    }
}
