/*
 * Abstract base for a CSV job that runs on a BackgroundWorker. It holds the file path, header flag
 * and column separator given at construction, counts rows, and turns row ends into throttled
 * progress reports. A subclass supplies CancelAsync, CalculatePercentProgress and Dispose. It
 * resets the counters by calling ProcessFile here before its own work, and has CsvFormBase_RowEnd
 * run once per row so RowCount and progress stay current.
 */
using System;
using System.ComponentModel;

namespace CsvTest
{
  public abstract class CsvFormBase : IDisposable
  {
    private int prevPercentProgress;
    private int reportCount;
    private char endColumnChar;
    private string errorText;
    private bool hasHeader;
    private string path;
    private string progressFormat;
    private int rowCount;
    private BackgroundWorker worker;

    protected abstract void CancelAsync();

    protected abstract int CalculatePercentProgress();

    public abstract void Dispose();

    public CsvFormBase(BackgroundWorker worker, string path, bool hasHeader, char endColumnChar)
    {
      this.EndColumnChar = endColumnChar;
      this.HasHeader = hasHeader;
      this.Worker = worker;
      this.Path = path;
    }

    public char EndColumnChar
    {
      get
      {
        return this.endColumnChar;
      }
      private set
      {
        this.endColumnChar = value;
      }
    }

    public string ErrorText
    {
      get
      {
        return this.errorText;
      }
      protected set
      {
        this.errorText = value;
      }
    }

    public bool HasHeader
    {
      get
      {
        return this.hasHeader;
      }
      private set
      {
        this.hasHeader = value;
      }
    }

    public string Path
    {
      get
      {
        return this.path;
      }
      private set
      {
        this.path = value;
      }
    }

    public string ProgressFormat
    {
      get
      {
        return this.progressFormat;
      }
      protected set
      {
        this.progressFormat = value;
      }
    }

    public int RowCount
    {
      get
      {
        return this.rowCount;
      }
      private set
      {
        this.rowCount = value;
      }
    }

    public BackgroundWorker Worker
    {
      get
      {
        return this.worker;
      }
      private set
      {
        this.worker = value;
      }
    }

    public string GetProgressText(bool final)
    {
      // ProgressFormat receives {0} = RowCount, {1} = "s" unless the count is exactly 1, and {2} =
      // "." for the final text or "..." while running. A format of "{0} row{1}{2}" gives "1 row."
      // or "250 rows...".
      return string.Format(this.ProgressFormat, this.RowCount, this.RowCount == 1 ? string.Empty : "s", final ? "." : "...");
    }

    public virtual void ProcessFile()
    {
      this.prevPercentProgress = 0;
      this.reportCount = 0;
      this.RowCount = 0;
    }

    /// <summary>
    /// Swallows any exception from Dispose and always nulls the caller's reference, so a second
    /// call on the same field does nothing.
    /// </summary>
    protected void Dispose<T>(ref T obj) where T : class, IDisposable
    {
      if (obj == null)
        return;
      try
      {
        obj.Dispose();
      }
      catch
      {
      }
      finally
      {
        obj = default (T);
      }
    }

    protected void CsvFormBase_RowEnd(object sender, EventArgs e)
    {
      ++this.RowCount;
      if (this.Worker.CancellationPending)
        this.CancelAsync();
      int percent = this.CalculatePercentProgress();
      if (percent < 0)
        percent = 0;
      if (percent > 100)
        percent = 100;
      // Reports only when the clamped percent changes, or after 1000 consecutive rows at the same
      // percent. For example, if progress stays at 42, the 1000th such row brings reportCount to
      // 1000 and reports 42 again.
      if (percent == this.prevPercentProgress && ++this.reportCount < 1000)
        return;
      this.prevPercentProgress = percent;
      this.reportCount = 0;
      this.Worker.ReportProgress(percent);
    }
  }
}
