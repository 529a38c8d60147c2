/*
 * Combines several weighted progress sources into one console percentage: each GetReporter call
 * registers a part with its share of the total, and every report sums all parts and rewrites the
 * line when the rounded value changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public class ProgressReport
    {
        private int _lastProgress;
        private readonly List<ProgressItem> _progressParts = new List<ProgressItem>();
        internal class ProgressItem
        {
            private double _progressPercentage;

            public double Progress
            {
                get => _progressPercentage;
                set => _progressPercentage = value;
            }
        }

        public Action<long> GetReporter(long totalValue, double totalPct)
        {
            ProgressItem progressPart = new ProgressItem();
            _progressParts.Add(progressPart);

            return value =>
            {
                // Clamps value to 0..totalValue and scales it to this part's share; with
                // totalValue 200 and totalPct 40, value 50 gives 10.
                progressPart.Progress = Math.Max(Math.Min(value, totalValue), 0L) * totalPct / totalValue;
                // The shown percentage is the sum over every registered part, rounded to the
                // nearest even integer on ties by Convert.ToInt32.
                ReportProgress(Convert.ToInt32(_progressParts.Sum(x => x.Progress)));
            };
        }

        public void ReportCompleted()
        {
            ReportProgress(100);
        }

        private void ReportProgress(int progress)
        {
            // Skips writing when the rounded percentage is unchanged, so repeated reports do not
            // redraw the console line.
            if (_lastProgress == progress)
                return;

            _lastProgress = progress;

            ConsoleEntry.ReplaceOrWriteLine($@"{progress}% - migrated.");
        }
    }
}
