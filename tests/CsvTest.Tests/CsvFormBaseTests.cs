/*
 * Checks how CsvFormBase turns row ends into BackgroundWorker progress reports, using a subclass
 * whose percent the test sets directly. The worker's DoWork runs on a pool thread. Its
 * ProgressChanged and RunWorkerCompleted handlers come back through the installed Windows Forms
 * context, and this thread pumps them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CsvTest.Tests
{
    public class CsvFormBaseTests
    {
        /// <summary>
        /// A CsvFormBase whose progress is whatever the test sets.
        /// </summary>
        private class FixedProgress : CsvFormBase
        {
            public int Percent;

            public FixedProgress(BackgroundWorker worker) : base(worker, "fixed.csv", true, ',')
            {
            }

            public void EndRows(int count)
            {
                for (int i = 0; i < count; i++) {
                    // Calls the base's protected row-end handler directly, once per simulated row.
                    this.CsvFormBase_RowEnd(this, EventArgs.Empty);
                }
            }

            protected override void CancelAsync()
            {
            }

            protected override int CalculatePercentProgress()
            {
                return this.Percent;
            }

            public override void Dispose()
            {
            }
        }

        [Fact]
        public void RowEndReportsOnAChangeOrEveryThousandRowsClamped()
        {
            // RunWorkerAsync captures this context, so reports are posted to this thread's message
            // loop and run only during the DoEvents calls below.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            FixedProgress csv = new FixedProgress(worker);
            List<int> reports = new List<int>();
            bool done = false;
            worker.ProgressChanged += (sender, e) => reports.Add(e.ProgressPercentage);
            worker.RunWorkerCompleted += (sender, e) => done = true;
            worker.DoWork += (sender, e) => {
                csv.Percent = 42;
                csv.EndRows(2500);
                csv.Percent = 150;
                csv.EndRows(1);
                csv.Percent = -5;
                csv.EndRows(1);
            };
            worker.RunWorkerAsync();
            for (DateTime limit = DateTime.Now.AddSeconds(30); !done && DateTime.Now < limit;) {
                Application.DoEvents();
                Thread.Sleep(5);
            }

            // Expected: three reports of 42 over the 2,500 rows, then 150 clamped to 100 and -5
            // clamped to 0.
            Assert.Equal(new int[] { 42, 42, 42, 100, 0 }, reports);
            // RowCount counts every row ended: 2500 + 1 + 1 = 2502.
            Assert.Equal(2502, csv.RowCount);
        }
    }
}
