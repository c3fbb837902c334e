/*
 * Reads the whole CSV file at the given path into a DataTable on a background run. Progress is
 * taken from the file stream's position over its length, and GetTable hands the finished table
 * over.
 */
using System;
using System.Data;
using System.IO;

namespace CsvTest
{
	public class CsvFormReader : CsvFormBase
	{
		private Extended.IO.Csv.CsvReader reader;
		private DataTable table;

		public CsvFormReader(System.ComponentModel.BackgroundWorker worker, string path, bool hasHeader, char endColumnChar) : base(worker, path, hasHeader, endColumnChar)
		{
			this.ProgressFormat = "Read {0:#,0} row{1} of file{2}";
			this.ErrorText = "Error reading file.";
			this.reader = new Extended.IO.Csv.CsvReader(path);
			this.reader.EndColumnChar = this.EndColumnChar;
			this.reader.RowEnd += new EventHandler(this.CsvFormBase_RowEnd);
		}
		/// <summary>
		/// Clears the field before returning, so a later Dispose does not dispose the table the
		/// caller now holds; a second call returns null.
		/// </summary>
		public DataTable GetTable()
		{
			DataTable tmp = this.table;
			this.table = null;
			return tmp;
		}
		public override void ProcessFile()
		{
			base.ProcessFile();

			try {
				this.table = this.reader.ReadTable(this.HasHeader);
			}
			catch {
				this.Dispose(ref this.table);
				throw;
			}
		}
		protected override void CancelAsync()
		{
			this.reader.CancelAsync();
		}
		protected override int CalculatePercentProgress()
		{
			Stream st = ((StreamReader)this.reader.BaseReader).BaseStream;
			double pos = st.Position;
			double count = st.Length;
			double rval = (count == 0) ? 100.0 : (pos / count) * 100.0;
			return (int)rval;
		}
		public override void Dispose() {
			this.Dispose(ref this.table);
			this.Dispose(ref this.reader);
		}
	}
}
