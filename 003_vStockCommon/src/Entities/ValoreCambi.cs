/*
 * Pairs a string label with a double value. The two-argument constructor leaves DataOriginale at
 * DateTime's default.
 */
using System;

namespace vStock.Common.Entities
{
    public class ValoreCambi
    {
        public string Data { get; set; }
        public DateTime DataOriginale { get; set; }
        public double Value { get; set; }
        public ValoreCambi() { }
        public ValoreCambi(string name, double value)
        {
            this.Data = name;
            this.Value = value;
        }
    }
}
