/*
 * Tests ProgressCompositeVM, which reports the weighted mean of its parts' progress. Parts are
 * added with AddPart or passed in a weight dictionary. Each part's value is capped at 1, and a
 * composite whose weights total zero stays at 0. Reports reach LastReportedProgress
 * asynchronously, so WaitFor polls for up to five seconds before asserting.
 */
using System.Collections.Generic;
using System.Threading;
using BelveTor.Common.WPF;
using Xunit;

namespace BelveTor.Tests
{
    public class ProgressTests
    {
        private static void WaitFor(ProgressVM<double> progress, double value)
        {
            // The composite's value is updated asynchronously, so the test polls and then asserts.
            // The assert gives a clear failure if the value never arrives.
            SpinWait.SpinUntil(() => progress.LastReportedProgress == value, 5000);
            Assert.Equal(value, progress.LastReportedProgress);
        }

        [Fact]
        public void CompositeReportsTheWeightedMeanOfItsParts()
        {
            var composite = new ProgressCompositeVM();
            var light = composite.AddPart(1);
            var heavy = composite.AddPart(3);

            light.Report(0.5);
            heavy.Report(1.0);

            // With weights 1 and 3: (1 × 0.5 + 3 × 1.0) / 4 = 0.875.
            WaitFor(composite, 0.875);
        }

        /// <summary>
        /// First case: 2.0 is capped to 1, so (1 + 1) / 2 = 1. Second case: (0.5 + 0) / 2 = 0.25.
        /// </summary>
        [Theory]
        [InlineData(2.0, 1.0, 1.0)]   // a part over 1 counts as 1
        [InlineData(0.5, 0.0, 0.25)]
        public void CompositeCapsEachPartAtOne(double first, double second, double expected)
        {
            var a = new ProgressVM<double>();
            var b = new ProgressVM<double>();
            var composite = new ProgressCompositeVM(new Dictionary<ProgressVM<double>, double> { { a, 1 }, { b, 1 } });

            a.Report(first);
            b.Report(second);

            WaitFor(composite, expected);
        }

        [Fact]
        public void CompositeWithoutWeightReportsZero()
        {
            var composite = new ProgressCompositeVM();
            var part = composite.AddPart(0);

            part.Report(0.7);

            // There is no value to wait for, so the test simply lets 300 ms pass before checking
            // that a zero total weight still gives 0.
            SpinWait.SpinUntil(() => false, 300);
            Assert.Equal(0, composite.LastReportedProgress);
        }
    }
}
