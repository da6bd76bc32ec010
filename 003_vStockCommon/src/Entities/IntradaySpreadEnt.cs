/*
 * Pairs a spread value and its time, each with its own bool flag.
 */
using System;

namespace vStock.Common.Entities
{
    public class IntradaySpreadEnt
    {
        public double Valore { get; set; }
        public bool ValoreIsEnabled { get; set; }
        public DateTime Orario { get; set; }
        public bool OrarioIsEnabled { get; set; }
    }
}
