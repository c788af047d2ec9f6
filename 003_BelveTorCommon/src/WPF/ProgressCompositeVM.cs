/*
 * Combines several progress parts into one weighted progress value. Whenever any part reports, the
 * composite recomputes the weighted average and reports it through its own Report.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTor.Common.WPF
{
    public class ProgressCompositeVM : ProgressVM<double>
    {
        private readonly Dictionary<ProgressVM<double>, double> _partsWeight;

        public ProgressCompositeVM(Dictionary<ProgressVM<double>, double> partsWeight)
        {
            _partsWeight = partsWeight;
            foreach(var item in _partsWeight)
            {
                item.Key.ProgressChanged += Item_ProgressChanged;
            }
        }

        public ProgressCompositeVM()
        {
            _partsWeight = new Dictionary<ProgressVM<double>, double>();
        }

        public ProgressVM<double> AddPart(double weight)
        {
            return AddPart(new ProgressVM<double>(), weight);
        }

        public ProgressVM<double> AddPart(ProgressVM<double> part, double weight)
        {
            _partsWeight.Add(part, weight);
            part.ProgressChanged += Item_ProgressChanged;
            // Recomputes at once so the new part's weight counts in the composite value straight
            // away.
            Item_ProgressChanged(null, 0);
            return part;
        }

        private void Item_ProgressChanged(object sender, double e)
        {
            Report(CalculateCompositeProgress());
        }

        private double CalculateCompositeProgress()
        {
            var totalWeight = _partsWeight.Sum(pw => pw.Value);
            // Each part is capped at 1. Parts weighted 1 and 3 at 1.0 and 0.5 give (1 + 1.5) / 4 =
            // 0.625.
            var totalProgress = _partsWeight.Sum(pw => pw.Value * Math.Min(1, pw.Key.LastReportedProgress));

            // With no parts, or weights that sum to zero, the result is 0 instead of a division by
            // zero.
            if (totalWeight == 0)
                return 0;

            return totalProgress / totalWeight;
        }
    }
}
