/*
 * Reads in-memory CSV text through CsvReader, both row by row with typed columns and as a
 * DataTable with or without a header. It also covers the Trim, Equals and CommentQuote options.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Extended.IO.Csv;
using Xunit;

namespace CsvTest.Tests
{
    public class CsvReaderTests
    {
        private static CsvReader Reader(string text, CsvOption options)
        {
            // The text goes in as UTF-8 bytes, so accented fields such as "Pérez" must decode back
            // unchanged.
            CsvReader reader = new CsvReader(new MemoryStream(Encoding.UTF8.GetBytes(text)));
            reader.Options = options;
            return reader;
        }

        [Fact]
        public void ReadsRowsTypedColumnsAndTables()
        {
            // The third field is quoted: its comma stays in the value and each doubled quote
            // becomes one, giving a, "b".
            CsvReader reader = Reader("7,true,\"a, \"\"b\"\"\"\n", CsvOption.Default);
            Assert.True(reader.ReadRowStart());
            Assert.Equal(7, reader.ReadInt32());
            Assert.True(reader.ReadColumn<bool>());
            Assert.Equal("a, \"b\"", reader.ReadString());
            Assert.False(reader.HasColumn);
            // With the only row used up, ReadRow returns null at the end of input.
            Assert.Null(reader.ReadRow());

            DataTable table = Reader("Name,Name,Age\nAna,Pérez,30\nLuis,Díaz,41\n", CsvOption.Default).ReadTable(true);
            // A repeated header gets a numeric suffix, so the second Name becomes Name-1.
            Assert.Equal(new string[] { "Name", "Name-1", "Age" }, new string[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName });
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(new object[] { "Luis", "Díaz", "41" }, table.Rows[1].ItemArray);
        }

        [Fact]
        public void ReadsWithoutHeaderFromTheFirstLine()
        {
            DataTable table = Reader("a,b\nc,d\n", CsvOption.Default).ReadTable(false);

            Assert.Equal("Column-1", table.Columns[0].ColumnName);
            Assert.Equal("Column-2", table.Columns[1].ColumnName);
            Assert.Equal(new object[] { "a", "b" }, table.Rows[0].ItemArray);
            Assert.Equal(2, table.Rows.Count);
            // A last line without a row end still yields its row.
            Assert.Equal(new object[] { "e", "f" }, Reader("e,f", CsvOption.Default).ReadTable(false).Rows[0].ItemArray);
            // A reader built on a TextReader rather than a stream is expected to refuse ReadTable.
            Assert.Throws<System.NotSupportedException>(() => new CsvReader(new StringReader("a\n")).ReadTable(false));
        }

        [Fact]
        public void TrimKeepsQuotedText()
        {
            CsvReader reader = Reader("  \" a b \" ,c \n", CsvOption.Default | CsvOption.Trim);

            // Trim drops the blanks around the quotes and after c, yet keeps those inside the
            // quotes.
            Assert.Equal(new List<string> { " a b ", "c" }, reader.ReadRow());
        }

        [Fact]
        public void EqualsReadsAFormulaBackAsOneField()
        {
            StringWriter text = new StringWriter();
            CsvWriter writer = new CsvWriter(text);
            writer.Options = CsvOption.Default | CsvOption.Formula;
            writer.WriteRow(new string[] { "a,b", "c" });

            CsvReader reader = Reader(text.ToString(), CsvOption.Default | CsvOption.Equals);
            // A value written with Formula is read back whole with Equals, comma included.
            Assert.Equal(new List<string> { "a,b", "c" }, reader.ReadRow());
        }

        [Fact]
        public void CommentInsideQuotesEndsTheLine()
        {
            CsvReader reader = Reader("\"a#b\",c\nd\n", CsvOption.Default | CsvOption.Comment | CsvOption.CommentQuote);

            // CommentQuote lets # start a comment even inside quotes, so the rest of line one is
            // dropped and the next row is d.
            Assert.Equal(new List<string> { "a" }, reader.ReadRow());
            Assert.Equal(new List<string> { "d" }, reader.ReadRow());
        }
    }
}
