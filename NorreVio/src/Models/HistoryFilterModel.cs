/*
 * Pairs a display string with a nullable TimeSpan; neither value is checked or derived.
 */
using System;

namespace NorreVio.Models
{
    public class HistoryFilterModel
    {
        private string bjf;
        private TimeSpan? bjg;
        public string DisplayValue { get => bjf; set => bjf = value; }
        public TimeSpan? FilterTimeSpan { get => bjg; set => bjg = value; }
    }
}
