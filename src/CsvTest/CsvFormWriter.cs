/*
 * Writes either a DataTable or a DataGridView, whichever SetData set last, to the file at the
 * given path through a CsvWriter. The writer's row-end event drives progress, which is rows
 * written over total rows plus the header. Grid columns are written in display order as formatted
 * values. Dispose disposes only the writer, so the table or grid stays with the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace CsvTest
{
	public class CsvFormWriter : CsvFormBase
	{
		private Extended.IO.Csv.CsvWriter writer;
		private DataTable table;
		private int totalCount;
		private DataGridView view;

		public CsvFormWriter(System.ComponentModel.BackgroundWorker worker, string path, bool hasHeader, char endColumnChar) : base(worker, path, hasHeader, endColumnChar)
		{
			this.ProgressFormat = "Wrote {0:#,0} row{1} of file{2}";
			this.ErrorText = "Error writing file.";
			this.writer = new Extended.IO.Csv.CsvWriter(path);
			this.writer.EndColumnChar = this.EndColumnChar;
			this.writer.RowEnd += new EventHandler(this.CsvFormBase_RowEnd);
		}
		public override void ProcessFile()
		{
			base.ProcessFile();
			if (this.table != null) this.writeDataTable();
			else this.writeDataGridView();
			// Flushed here, so that a write that fails, as on a full disk, fails the run and is not
			// lost in Dispose.
			this.writer.BaseWriter.Flush();
		}
		/// <summary>
		/// Each SetData overload clears the other source, so ProcessFile writes only the one set
		/// last.
		/// </summary>
		public void SetData(DataTable table)
		{
			this.table = table;
			this.view = null;
		}
		public void SetData(DataGridView view)
		{
			this.view = view;
			this.table = null;
		}
		protected override void CancelAsync()
		{
			this.writer.CancelAsync();
		}
		protected override int CalculatePercentProgress()
		{
			// With a header and 4 rows, totalCount is 5, and a RowCount of 2 gives 40.
			double rval = (this.totalCount == 0) ? 100.0 : ((double)this.RowCount / (double)this.totalCount) * 100.0;
			return (int)rval;
		}
		private int compareDisplayIndex(DataGridViewColumn a, DataGridViewColumn b)
		{
			return a.DisplayIndex.CompareTo(b.DisplayIndex);
		}
		private void writeDataTable()
		{
			this.totalCount = this.table.Rows.Count;
			if (this.HasHeader) this.totalCount++;
			this.writer.WriteTable(this.table, this.HasHeader);
		}
		private void writeDataGridView()
		{
			DataGridViewRowCollection rows = this.view.Rows;
			this.totalCount = rows.Count;
			if (this.HasHeader) this.totalCount++;
			// Copied and sorted by DisplayIndex so the output follows the on-screen order, while
			// cells are still looked up by column.Index.
			List<DataGridViewColumn> columns = new List<DataGridViewColumn>(this.view.Columns.Count);
			foreach (DataGridViewColumn column in this.view.Columns) {
				columns.Add(column);
			}
			columns.Sort(this.compareDisplayIndex);

			if (this.HasHeader) {
				this.writer.WriteRowStart();
				foreach (DataGridViewColumn column in columns) {
					this.writer.Write(column.Name);
				}
				this.writer.WriteRowEnd();
			}

			foreach (DataGridViewRow row in this.view.Rows) {
				// The placeholder row for new entries holds no data and is not written.
				if (row.IsNewRow) {
					continue;
				}
				// Cancellation is checked once per row, after the header is written, so a
				// cancelled run keeps the rows already written.
				if (this.writer.CancellationPending) {
					break;
				}
				this.writer.WriteRowStart();
				DataGridViewCellCollection cells = row.Cells;
				foreach (DataGridViewColumn column in columns) {
					this.writer.Write(cells[column.Index].FormattedValue);
				}
				this.writer.WriteRowEnd();
			}
		}
		public override void Dispose()
		{
			this.Dispose(ref this.writer);
		}
	}
}
